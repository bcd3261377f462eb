/*
 * The request envelope that SendRequestPostAsync serializes with property names as written. It
 * fills ver, tok, tel, ve and vf, sets sec from CreateSEC, and encrypts the rest except sec and
 * fil. Every property is a string. All but sec and fil feed the signature, so adding a field here
 * does not sign it.
 */
using System.Text.Json.Serialization;
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    public class Req
    {
        public string ver { get; set; }
        public string tok { get; set; }
        public string sec { get; set; }

        public string req { get; set; }
        public string tel { get; set; }
        public string v0 { get; set; }
        public string v1 { get; set; }
        public string v2 { get; set; }
        public string v3 { get; set; }
        public string v4 { get; set; }
        public string v5 { get; set; }
        public string v6 { get; set; }
        public string v7 { get; set; }
        public string v8 { get; set; }
        public string v9 { get; set; }
        public string va { get; set; }
        public string vb { get; set; }
        public string vc { get; set; }
        public string vd { get; set; }
        public string ve { get; set; }
        public string vf { get; set; }
        public string fil { get; set; }

    }
}
