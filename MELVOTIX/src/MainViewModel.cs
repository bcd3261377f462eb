/*
 * Builds one timer view model per race in App.races000 once, at construction.
 */
using System;
using System.Collections.ObjectModel;

namespace MELVOTIX
{
    public class MainViewModel
    {

        public ObservableCollection<TimerItemViewModel> Timers { get; set; }

        public MainViewModel()
        {
            Timers = new ObservableCollection<TimerItemViewModel>();

            Console.WriteLine("MODEL>started>>>>>>>>>>>>>>>");
            // Timers keeps the enumeration order of App.races000; an empty source leaves it empty.
            foreach (Models.RaceType s in App.races000)
            {
                Timers.Add(new TimerItemViewModel(s));
            }
        }

    }
}
