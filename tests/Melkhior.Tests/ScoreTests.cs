/*
 * Covers score submission from start to finish and the parsing around it. One test runs the
 * ScoreServer stub as a separate mono process and sends the game's requests to it through a global
 * WebRequest proxy. Another points the proxy at a port with nothing listening, to force a failure.
 * The rest parse Score, ScoreList, WebResult and the zipped submission string directly. The proxy
 * is a process-wide setting, so each test clears it when done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Melkhior.Helper;
using Melkhior.Modules;
using Melkhior.Objects;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Melkhior.Tests
{
    public class ScoreTests
    {
        /// <summary>
        /// Binding to port 0 makes the system choose a free port. The port is read and then
        /// released so the server process or the failing test can use it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void SubmitScoreSendsTheNameAndShowsItsPlace()
        {
            var game = TestGame.Start();
            var port = FreePort();
            var start = new ProcessStartInfo("mono", "ScoreServer.exe " + port) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true };
            using (var server = Process.Start(start))
            {
                try
                {
                    // Waits for the server's first output line, which it prints once listening, so
                    // no request is sent too early.
                    server.StandardOutput.ReadLine();
                    WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
                    GameVariation.PlayerCharacter = PlayerCharacterType.Ashby;
                    // Character "1" with one room of 12.5 seconds; the stub keeps a separate table
                    // for each character.
                    ScoreHelper.Reset("1", "000001");
                    ScoreHelper.AddRoom("001", 12.5);
                    game.Go(ModuleBase.Modules.SubmitScore);

                    // An empty name is refused with this message. The digit typed next is removed
                    // by Back, so the name sent is "ANNA".
                    game.Press(Keys.Enter);
                    Assert.Equal("Please type a name", TestGame.Private(game.Module, "_message"));
                    game.Type(Keys.A, (Keys)'N', Keys.D9, Keys.Back, (Keys)'N', Keys.A, Keys.Enter);
                    // Keeps ANNA's result list; the later asserts show it still holds only ANNA
                    // after BOB submits.
                    var table = (ScoreList)TestGame.Private(game.Module, "_scores");
                    game.Press(Keys.Escape);
                    Assert.IsType<MainMenu>(game.Module);
                    // Using the same character "1" puts BOB in the same server table. With no room
                    // added, BOB ranks below ANNA's one room.
                    ScoreHelper.Reset("1", "000002");
                    game.Go(ModuleBase.Modules.SubmitScore);
                    game.Type((Keys)'B', (Keys)'O', (Keys)'B', Keys.Enter);

                    var score = Assert.Single(table);
                    Assert.Equal("ANNA", score.Name);
                    Assert.Equal(1, score.Position);
                    // The 12.5 seconds are sent as 12, which is shown as "00h 00m 12s".
                    Assert.Equal("00h 00m 12s", score.Score1);
                    Assert.Equal(1, score.Score2);
                    Assert.Equal(new[] { "ANNA", "BOB" }, ((ScoreList)TestGame.Private(game.Module, "_scores")).Select(s => s.Name));
                }
                finally
                {
                    // Clears the global proxy and kills the server, even when an assert fails, so
                    // later tests do not route to a closed port.
                    WebRequest.DefaultWebProxy = null;
                    server.Kill();
                }
            }
        }

        [Fact]
        public void AFailedSubmissionIsShownSavedAndLogged()
        {
            var game = TestGame.Start();
            // Nothing listens on this free port, so the submission fails.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());
            ScoreHelper.Reset("0", "000002");
            var saved = Directory.GetFiles(FileHelper.GetScoreFolder()).Length;
            game.Go(ModuleBase.Modules.SubmitScore);

            game.Type((Keys)'B', Keys.Enter);
            WebRequest.DefaultWebProxy = null;

            Assert.Equal("A problem occured, details written to error log.", TestGame.Private(game.Module, "_message"));
            // The failed submission must be saved as one more file in the score folder, and the
            // details go to a log file named with the date stamp.
            Assert.Equal(saved + 1, Directory.GetFiles(FileHelper.GetScoreFolder()).Length);
            Assert.True(File.Exists(Path.Combine(FileHelper.GetLogFolder(), FileHelper.GetDateStampedFilename("Log.txt"))));
        }

        [Fact]
        public void ScoresAndResultsAreParsed()
        {
            var score = new Score("3|ANNA|3725|5");
            Assert.Equal(3, score.Position);
            // 3725 seconds is 3600 + 120 + 5, which is 1 hour, 2 minutes and 5 seconds.
            Assert.Equal("01h 02m 05s", score.Score1);
            Assert.Equal(5, score.Score2);
            // With fewer than four fields the Name stays empty, while a position that is not a
            // number throws.
            Assert.Equal(string.Empty, new Score("3|ANNA").Name);
            Assert.Throws<FormatException>(() => new Score("x|ANNA|1|2"));
            // Empty pieces between the "::" separators are skipped, so only two scores are
            // counted.
            Assert.Equal(2, new ScoreList("::1|A|1|1::::2|B|2|2::").Count);

            var result = new WebResult();
            // The code is the text before the first colon, and Data is everything after it,
            // including any later colons. With no colon, Data is empty, and an unknown code is
            // read as Block.
            result.ParseReponseString("VERIFY:a:b");
            Assert.Equal(WebResult.ResultCode.Verify, result.Code);
            Assert.Equal("a:b", result.Data);
            result.ParseReponseString("BLOCK");
            Assert.Equal(WebResult.ResultCode.Block, result.Code);
            Assert.Equal(string.Empty, result.Data);
            result.ParseReponseString("HUH:x");
            Assert.Equal(WebResult.ResultCode.Block, result.Code);
        }

        [Fact]
        public void TheSubmissionHoldsTheScoreAndTrail()
        {
            ScoreHelper.Reset("2", "000003");
            ScoreHelper.AddRoom("001", 12.9);

            // The submission is character "2" joined to seed "000003", then name, seconds and
            // rooms, then the trail. Each field ends in ':', and room 001 at 12.9 seconds becomes
            // "00112". Unzip reverses the gzip step after the Base64 decode.
            var text = ScoreHelper.Unzip(Convert.FromBase64String(ScoreHelper.CreateSubmissionString("ANNA", 12, 3)));

            Assert.Equal("2000003:ANNA:12:3:00112:", text);
        }
    }
}
