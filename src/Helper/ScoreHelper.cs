/*
 * Records a run's room trail and submits or fetches high scores over HTTP. Reset starts a run with
 * a character and seed, and AddRoom appends each room visit. PostScore packs these with the name
 * and two scores into a colon-separated string, gzip-compresses it, Base64-encodes it and
 * form-posts it, while GetScores asks for a window of scores around an index. Both requests parse
 * the reply through WebResult, which splits it into a status code and data; ScoreList and Score
 * turn that data into entries with a formatted time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Web;
using Melkhior.Objects;

namespace Melkhior.Helper
{
    public class Score
    {
	    public string Name { get; set; } = string.Empty;

	    public string Score1 { get; set; } = string.Empty;

	    public int Score2 { get; set; }

	    public int Position { get; set; }

		public Score(string scoreString)
		{
			// Expects exactly four '|' fields: position, name, total seconds and the second score.
			// Any other field count leaves the defaults, and a non-numeric field makes int.Parse
			// throw.
			string[] scoreArray = scoreString.Split(new[] { "|" }, StringSplitOptions.None);

			if (scoreArray.Length == 4)
			{
				Position = int.Parse(scoreArray[0]);
				Name = scoreArray[1];

				var seconds = int.Parse(scoreArray[2]);
				// Splits total seconds into hours, minutes and seconds. For example, 3725 gives h
				// = 1, m = (3725 - 3600) / 60 = 2 and 5 seconds left, formatted as "01h 02m 05s".
				var h = (seconds / 3600);
				var m = (seconds - (h * 3600)) / 60;
				seconds = seconds - (h * 3600) - (m * 60);
				Score1 = string.Format("{0}h {1}m {2}s", h.ToString("00"), m.ToString("00"), seconds.ToString("00"));

				Score2 = int.Parse(scoreArray[3]);
			}
		}
    }

	public class ScoreList : List<Score>
	{
		public ScoreList(string scoresString)
		{
			// Entries are separated by "::". Empty pieces, such as the one after a trailing
			// separator, are skipped rather than parsed.
			string[] scoreStringSet = scoresString.Split(new[] { "::" }, StringSplitOptions.None);

            foreach (string scoreString in scoreStringSet)
			{
				if (scoreString != string.Empty)
				{
					Add(new Score(scoreString));
				}
			}
		}
	}

	public static class ScoreHelper
	{
		private const string _URL = "http://www.scores.example/melkhiorsmansion/Melkhior.ashx";

		/// <summary>
		/// Room visits for the current run in order, each stored as the room id followed by whole
		/// seconds. Reset creates the list, so AddRoom and GetTrailString need Reset to have run
		/// first.
		/// </summary>
		private static List<string> _trail;
		private static string _character;
		private static string _seed;
		private static string _name;
		private static int _score1;
		private static int _score2;

		public static double TotalRoomTime { get; private set; }

		public static void Reset(string character, string seed)
		{
			_trail = new List<string>();
			_character = character;
			_seed = seed;
			TotalRoomTime = 0;
		}

		public static void AddRoom(string roomID, double roomTime)
		{
			// The trail keeps truncated seconds while TotalRoomTime keeps the exact sum. For
			// example, AddRoom("A", 12.9) appends "A12" and adds 12.9.
			var time = (int)roomTime;
			TotalRoomTime += roomTime;
			_trail.Add(roomID + time.ToString());
		}

		public static string CreateSubmissionString(string name, int score1, int score2)
		{
			_name = name;
			_score1 = score1;
			_score2 = score2;

			// Character and seed are joined with no separator. Then the name, both scores and each
			// trail entry follow, each ending in ':', giving for example "CS:N:10:20:A12:" before
			// compression.
			var s = _character + _seed + ":";
			s = s + _name + ":";
			s = s + _score1 + ":";
			s = s + _score2 + ":";

			if (_trail != null)
			{
				foreach (var t in _trail)
				{
					s = s + t + ":";
				}
			}

			// Gzip shrinks the text and Base64 turns the compressed bytes back into text that can
			// be posted.
			return Convert.ToBase64String(Zip(s));
		}

		public static void ReadSubmissionString(string encodedString)
		{
		}

		public static WebResult PostScore(string name, int score1, int score2)
		{
			var returnResult = new WebResult();
			var data = string.Empty;

			try
			{
				var request = WebRequest.Create(_URL);
				
				// Base64 text can contain '+', '/' and '=', which must be URL-encoded to survive
				// as a form value.
				data = HttpUtility.UrlEncode(CreateSubmissionString(name, score1, score2));
				var postData = "cmd=score&data=" + data;
				var bytes = Encoding.Default.GetBytes(postData);

				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = bytes.Length;

				// The body is written and the request stream closed before GetResponse reads the
				// reply.
				var stream = request.GetRequestStream();
				stream.Write(bytes, 0, bytes.Length);
				stream.Flush();
				stream.Close();

				using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					returnResult.ParseReponseString(reader.ReadToEnd());
				}
			}
			catch (Exception ex)
			{
				// On any failure, the encoded submission is saved to a timestamped file in the
				// score folder. If the failure happened before encoding, data is still empty and
				// an empty file is written.
				var fileName = FileHelper.GetDateTimeStampedFilename("Score.bin");
				File.WriteAllText(Path.Combine(FileHelper.GetScoreFolder(), fileName), data);

				Program.ReportError(ex.Message, ex.ToString(), false);

				returnResult.Code = WebResult.ResultCode.Error;
				returnResult.Data = "A problem occured, details written to error log.";
			}

			return returnResult;
		}

		public static WebResult GetScores(int scoreIndex, int padding)
		{
			var returnResult = new WebResult();

			try
			{
				var request = WebRequest.Create(_URL);

				
				// Sends the character as its enum number, followed by the index and padding,
				// separated by colons.
				var postData = string.Format("cmd=loadaroundindex&data={0}:{1}:{2}", (int)GameVariation.PlayerCharacter, scoreIndex, padding);
				var bytes = Encoding.Default.GetBytes(postData);

				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = bytes.Length;

				var stream = request.GetRequestStream();
				stream.Write(bytes, 0, bytes.Length);
				stream.Flush();
				stream.Close();

				using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					returnResult.ParseReponseString(reader.ReadToEnd());
				}
			}
			catch (Exception ex)
			{
				// Unlike PostScore, nothing is saved to disk on failure; the caller only sees Code
				// Error and the message.
				Program.ReportError(ex.Message, ex.ToString(), false);

				returnResult.Code = WebResult.ResultCode.Error;
				returnResult.Data = "A problem occured, details written to error log.";
			}

			return returnResult;
		}

		public static byte[] Zip(string str)
		{
			using (var msInput = new MemoryStream(Encoding.UTF8.GetBytes(str)))
			using (var msOutput = new MemoryStream())
			{
				// The GZipStream is disposed before ToArray so that its final block and footer are
				// written into msOutput. Reading earlier would give truncated data.
				using (var gs = new GZipStream(msOutput, CompressionMode.Compress))
				{
					ZipCopyTo(msInput, gs);
				}

				return msOutput.ToArray();
			}
		}

		public static string Unzip(byte[] bytes)
		{
			// Reverses Zip: it decompresses the gzip bytes and decodes the result as UTF-8.
			using (var msInput = new MemoryStream(bytes))
			using (var msOutput = new MemoryStream())
			{
				using (var gs = new GZipStream(msInput, CompressionMode.Decompress))
				{
					ZipCopyTo(gs, msOutput);
				}

				return Encoding.UTF8.GetString(msOutput.ToArray());
			}
		}

		public static string GetTrailString()
		{
			var s = string.Empty;
			
			// Uses the same trail format as CreateSubmissionString, for example "A12:B40:". Unlike
			// that method, which skips a null trail, this throws if Reset was never called.
			foreach (var t in _trail)
			{
				s = s + t + ":";
			}

			return s;
		}
		
		private static void ZipCopyTo(Stream src, Stream dest)
		{
			var bytes = new byte[4096];
			int cnt;

			// Copies in 4096-byte chunks until Read returns 0, which marks the end of the source.
			while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
			{
				dest.Write(bytes, 0, cnt);
			}
		}
	}

	public class WebResult
    {
        public enum ResultCode
        {
            Unknown,
            Success,
            Verify,
            Block,
            Error
        };

        public ResultCode Code { get; set; }

        public string Data { get; set; } = string.Empty;

        public void ParseReponseString(string responseText)
        {
            // Splits only at the first ':'. "OK:1|N|60|5" gives Code Success and Data "1|N|60|5",
            // while "VERIFY" alone gives Verify with empty Data. Any exception, such as one from
            // null text, sets Error.
            try
            {
                string responseCode;

                if (responseText.Contains(":"))
                {
                    responseCode = responseText.Substring(0, responseText.IndexOf(":"));
                    Data = responseText.Substring(responseCode.Length + 1);
                }
                else
                {
                    responseCode = responseText;
                    Data = string.Empty;
                }

                SetCodeFromString(responseCode);
            }
            catch
            {
                Code = ResultCode.Error;
                Data = string.Empty;
            }
        }

        public void SetCodeFromString(string responseText)
        {
            // Text other than the four known codes leaves Code unchanged, and Code is Unknown on a
            // new WebResult.
            switch (responseText)
            {
                case "OK":
                    Code = ResultCode.Success;
                    return;

                case "VERIFY":
                    Code = ResultCode.Verify;
                    return;

                case "BLOCK":
                    Code = ResultCode.Block;
                    return;

                case "ERROR":
                    Code = ResultCode.Error;
                    return;
            }
        }
    }
}
