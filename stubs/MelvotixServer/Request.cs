// Stand-in for the MELVOTIX backend's request decoder: undoes MyClass.SendRequestPostAsync (AES key from sec, md5 check of sec as CreateSEC builds it).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public enum Access { Public, Session, User, Manager }

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class HandlesAttribute : Attribute
	{
		public HandlesAttribute(string name, Access access) { Name = name; Access = access; }
		public string Name { get; }
		public Access Access { get; }
	}

	public class Request
	{
		public Req Req { get; init; }
		public bool SecValid { get; init; }
		public string Ip { get; init; }
		public Member User { get; set; }
		public bool TokenRejected { get; set; }
		public string Lang => Req.ve == "ar" || Req.ve == "en" ? Req.ve : "fa";
	}

	public static class Crypto
	{
		const string Pi = "3.1415926536";
		const string FixString = "+98=0098";
		const string Salt = "SEC_SALT_PLACEHOLDER";

		public static Request Decode(Req body, string ip)
		{
			var sec = body.sec ?? "";
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes(sec + Pi + FixString));
			using var aes = Aes.Create();
			aes.Key = hash;
			var iv = hash.Take(16).ToArray();
			string Open(string field)
			{
				if (string.IsNullOrEmpty(field)) return "";
				var plain = aes.DecryptCbc(Convert.FromBase64String(field), iv, PaddingMode.PKCS7);
				return Encoding.UTF8.GetString(plain);
			}
			var req = new Req
			{
				sec = sec, ver = Open(body.ver), tok = Open(body.tok), req = Open(body.req), tel = Open(body.tel),
				v0 = Open(body.v0), v1 = Open(body.v1), v2 = Open(body.v2), v3 = Open(body.v3), v4 = Open(body.v4),
				v5 = Open(body.v5), v6 = Open(body.v6), v7 = Open(body.v7), v8 = Open(body.v8), v9 = Open(body.v9),
				va = Open(body.va), vb = Open(body.vb), vc = Open(body.vc), vd = Open(body.vd), ve = Open(body.ve),
				vf = Open(body.vf), fil = body.fil,
			};
			return new Request { Req = req, SecValid = SecOf(req) == sec, Ip = ip };
		}

		public static string SecOf(Req p)
		{
			if (p.sec == null || p.sec.Length <= 32) return null;
			var r = p.sec.Substring(32);
			var text = Salt + p.v0 + r + p.ver + p.tok + Pi + p.tel + p.v1 + p.v2 + p.v3 + p.v4 + p.v5 + p.v6 + p.v7 + p.v8 + p.v9
				+ p.va + p.vb + p.vc + p.vd + p.ve + p.vf + p.req + FixString;
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant() + r;
		}
	}
}
