// Stand-in for the MELVOTIX backend's photo store: members' and pigeons' photos, uploaded as base64, checked for type, size, dimensions and count, the main one shown everywhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Photo
	{
		public int Id { get; set; }
		public int MemberId { get; set; }
		public int PigeonId { get; set; }
		public string File { get; set; }
	}

	public partial class State
	{
		public List<Photo> Photos { get; set; } = new List<Photo>();
		[JsonIgnore] public int MaxPhotos { get; set; } = 5;
		[JsonIgnore] public int MaxPhotoBytes { get; set; } = 10 * 1024 * 1024;
		[JsonIgnore] public int MinPhotoWidth { get; set; } = 200;
		[JsonIgnore] public double MaxPhotoAspect { get; set; } = 3;
	}

	public partial class Server
	{
		static readonly string[] photoExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
		static readonly string[] photoFields = { "f_id", "imagefilename" };

		string PhotoList(IEnumerable<Photo> photos, string main) =>
			Json.Only(photos.OrderByDescending(p => p.File == main).ThenByDescending(p => p.Id)
				.Select(p => new ProfileImageType { f_id = p.Id, imagefilename = ImageUrl(p.File) }), photoFields);

		Pigeon PigeonOf(Member owner, string id) =>
			owner == null ? null : State.Pigeons.FirstOrDefault(p => p.OwnerId == owner.Id && p.Id.ToString() == (id ?? "").Trim());

		bool MayManage(Member caller, Member owner) =>
			owner != null && (caller.Id == owner.Id || (caller.RoleId == Member.Manager && caller.ClubId != 0 && caller.ClubId == owner.ClubId));

		string Upload(Request r, Member member, Pigeon pigeon)
		{
			if (member == null)
				return "false,tell";
			var extension = Path.GetExtension(r.Req.v0 ?? "").ToLowerInvariant();
			if (!photoExtensions.Contains(extension))
				return "false,extension";
			byte[] bytes;
			try
			{
				bytes = Convert.FromBase64String(r.Req.fil ?? "");
			}
			catch (FormatException)
			{
				return "false,save";
			}
			if (bytes.Length == 0)
				return "false,save";
			if (bytes.Length > State.MaxPhotoBytes)
				return "false,length";
			var photos = State.Photos.Where(p => pigeon == null ? p.MemberId == member.Id && p.PigeonId == 0 : p.PigeonId == pigeon.Id);
			if (photos.Count() >= State.MaxPhotos)
				return "false,count";
			if (!PhotoSize(bytes, out var kind, out int width, out int height))
				return "false,extension";
			if (width < State.MinPhotoWidth)
				return "false,width";
			if (Math.Max(width, height) > State.MaxPhotoAspect * Math.Min(width, height))
				return "false,wh";
			var photo = new Photo { Id = State.NextId(State.Photos.Select(p => p.Id)), MemberId = member.Id, PigeonId = pigeon?.Id ?? 0 };
			photo.File = (pigeon == null ? "user" + member.Id : "pigeon" + pigeon.Id) + "-" + photo.Id + kind;
			State.Files[photo.File] = bytes;
			State.Photos.Add(photo);
			if (pigeon == null && string.IsNullOrEmpty(member.Image))
				member.Image = photo.File;
			if (pigeon != null && string.IsNullOrEmpty(pigeon.Image))
				pigeon.Image = photo.File;
			return "true,upload";
		}

		static bool PhotoSize(byte[] b, out string kind, out int width, out int height)
		{
			kind = null;
			width = height = 0;
			if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
			{
				kind = ".png";
				width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
				height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
			}
			else if (b.Length > 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
			{
				kind = ".gif";
				width = b[6] | b[7] << 8;
				height = b[8] | b[9] << 8;
			}
			else if (b.Length > 26 && b[0] == 'B' && b[1] == 'M')
			{
				kind = ".bmp";
				width = BitConverter.ToInt32(b, 18);
				height = Math.Abs(BitConverter.ToInt32(b, 22));
			}
			else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
			{
				for (int i = 2; i + 9 < b.Length && b[i] == 0xFF;)
				{
					int marker = b[i + 1], length = b[i + 2] << 8 | b[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						kind = ".jpg";
						height = b[i + 5] << 8 | b[i + 6];
						width = b[i + 7] << 8 | b[i + 8];
						break;
					}
					i += 2 + length;
				}
			}
			return kind != null && width > 0 && height > 0;
		}

		string MarkPhoto(Member owner, string id, bool ofPigeon)
		{
			var photo = PhotoOf(owner, id, ofPigeon);
			if (photo == null)
				return "false,mark";
			if (ofPigeon)
				State.Pigeons.First(p => p.Id == photo.PigeonId).Image = photo.File;
			else
				owner.Image = photo.File;
			return "true,mark";
		}

		string DeletePhoto(Member owner, string id, bool ofPigeon)
		{
			var photo = PhotoOf(owner, id, ofPigeon);
			if (photo == null)
				return "false,delete";
			State.Photos.Remove(photo);
			State.Files.Remove(photo.File);
			var rest = State.Photos.Where(p => ofPigeon ? p.PigeonId == photo.PigeonId : p.MemberId == owner.Id && p.PigeonId == 0)
				.OrderByDescending(p => p.Id).FirstOrDefault()?.File ?? "";
			if (ofPigeon)
			{
				var pigeon = State.Pigeons.First(p => p.Id == photo.PigeonId);
				if (pigeon.Image == photo.File)
					pigeon.Image = rest;
			}
			else if (owner.Image == photo.File)
				owner.Image = rest;
			return "true,delete";
		}

		Photo PhotoOf(Member owner, string id, bool ofPigeon) =>
			owner == null ? null : State.Photos.FirstOrDefault(p => p.Id.ToString() == (id ?? "").Trim() && p.MemberId == owner.Id && (p.PigeonId != 0) == ofPigeon);

		[Handles("userimages", Access.User)]
		string UserImages(Request r)
		{
			var member = State.MemberByTell((r.Req.v0 ?? "").Trim());
			if (!MayManage(r.User, member))
				return "[]";
			return PhotoList(State.Photos.Where(p => p.MemberId == member.Id && p.PigeonId == 0), member.Image);
		}

		[Handles("pigeonimages", Access.User)]
		string PigeonImages(Request r)
		{
			var pigeon = State.Pigeons.FirstOrDefault(p => p.Id.ToString() == (r.Req.v0 ?? "").Trim());
			if (pigeon == null || !MayManage(r.User, State.Members.FirstOrDefault(m => m.Id == pigeon.OwnerId)))
				return "[]";
			return PhotoList(State.Photos.Where(p => p.PigeonId == pigeon.Id), pigeon.Image);
		}

		[Handles("upuser", Access.User)]
		string UploadUserPhoto(Request r) =>
			ClubAllows(r.User, s => s.EditProfile) ? Upload(r, r.User, null) : "false,access";

		[Handles("markuserimage", Access.User)]
		string MarkUserPhoto(Request r) => MarkPhoto(r.User, r.Req.v0, false);

		[Handles("deluserimage", Access.User)]
		string DeleteUserPhoto(Request r) => DeletePhoto(r.User, r.Req.v0, false);

		[Handles("upuserpigeon", Access.User)]
		string UploadPigeonPhoto(Request r)
		{
			if (!ClubAllows(r.User, s => s.AddPigeon))
				return "false,access";
			var pigeon = PigeonOf(r.User, r.Req.v1);
			return pigeon == null ? "false,pigeon" : Upload(r, r.User, pigeon);
		}

		[Handles("markuserpigeonimage", Access.User)]
		string MarkPigeonPhoto(Request r) => MarkPhoto(r.User, r.Req.v0, true);

		[Handles("deluserpigeonimage", Access.User)]
		string DeletePigeonPhoto(Request r) => DeletePhoto(r.User, r.Req.v0, true);

		[Handles("adminupuser", Access.Manager)]
		string ManagerUploadUserPhoto(Request r) => Upload(r, MemberOfManagersClub(r, r.Req.v1), null);

		[Handles("adminmarkuserimage", Access.Manager)]
		string ManagerMarkUserPhoto(Request r) => MarkPhoto(MemberOfManagersClub(r, r.Req.v1), r.Req.v0, false);

		[Handles("admindeluserimage", Access.Manager)]
		string ManagerDeleteUserPhoto(Request r) => DeletePhoto(MemberOfManagersClub(r, r.Req.v1), r.Req.v0, false);

		[Handles("adminupuserpigeon", Access.Manager)]
		string ManagerUploadPigeonPhoto(Request r)
		{
			var member = MemberOfManagersClub(r, r.Req.v2);
			if (member == null)
				return "false,tell";
			var pigeon = PigeonOf(member, r.Req.v1);
			return pigeon == null ? "false,pigeon" : Upload(r, member, pigeon);
		}

		[Handles("adminmarkuserpigeonimage", Access.Manager)]
		string ManagerMarkPigeonPhoto(Request r) => MarkPhoto(MemberOfManagersClub(r, r.Req.v1), r.Req.v0, true);

		[Handles("admindeluserpigeonimage", Access.Manager)]
		string ManagerDeletePigeonPhoto(Request r) => DeletePhoto(MemberOfManagersClub(r, r.Req.v1), r.Req.v0, true);
	}
}
