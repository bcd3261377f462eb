using System;
using System.ComponentModel;
using MELVOTIX.Models;
using Xamarin.Forms;

namespace MELVOTIX
{
    public class TimerItemViewModel : INotifyPropertyChanged, IDisposable
    {
        readonly RaceType race;
        PropertyChangedEventHandler propertyChanged;
        bool ticking;
        bool disposed;

        public TimerItemViewModel(RaceType race)
        {
            this.race = race ?? new RaceType();
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChanged += value;
                StartTimer();
            }
            remove
            {
                propertyChanged -= value;
            }
        }

        public RaceType Race => race;
        public int id => race.id;
        public string noemosabeghe => race.noemosabeghe;
        public string clubid => race.clubid;
        public string onvanmosabeghe => race.onvanmosabeghe;
        public string startdate => race.startdate;
        public string starttime => race.starttime;
        public string enddate => race.enddate;
        public string endtime => race.endtime;
        public string kilometr => race.kilometr;
        public string meter => race.meter;
        public int vaziat => race.vaziat;
        public int pigeoncount => race.pigeoncount;
        public string namebashga => race.namebashga;
        public int usercount => race.usercount;
        public string imagefilename => race.imagefilename;
        public int visibale => race.visibale;

        public string TimerText => Zaman();

        void StartTimer()
        {
            if (ticking || disposed || race.vaziat != 1)
            {
                return;
            }
            ticking = true;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (disposed || propertyChanged == null)
                {
                    ticking = false;
                    return false;
                }
                propertyChanged(this, new PropertyChangedEventArgs(nameof(TimerText)));
                return true;
            });
        }

        string Zaman()
        {
            if (race.vaziat != 1)
            {
                return string.Empty;
            }
            var time = new DateTime();
            try { time = DateTime.Parse(race.startdate + " " + race.starttime); }
            catch { time = DateTime.Now; }
            TimeSpan x = DateTime.Now - time;
            if (MyClass.vbStartsWith(App.Mobile, "07")) { x = DateTime.Now.AddMinutes(App.defiqtime) - time; }
            if (x.Days > 0) return string.Format("{0}{1} {2:D2}{3} {4:D2}{5} {6:D2}{7}", x.Days, Localization.Instance["day"], x.Hours, Localization.Instance["hour"], x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
            else if (x.Days < 1 && x.Hours > 0) return string.Format("{0:D2}{1} {2:D2}{3} {4:D2}{5}", x.Hours, Localization.Instance["hour"], x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
            else if (x.Days < 1 && x.Hours < 1 && x.Minutes > 0) return string.Format("{0:D2}{1} {2:D2}{3}", x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
            else return string.Format("{0:D2}{1}", x.Seconds, Localization.Instance["sec"]);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
