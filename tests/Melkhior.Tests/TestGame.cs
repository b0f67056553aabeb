using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Melkhior.Helper;
using Melkhior.Modules;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melkhior.Tests
{
    /// <summary>
    /// One game for the whole run, started as Game.Run starts it (Initialize, then frames of
    /// Update and Draw) but stepped frame by frame, with its settings in a folder of its own.
    /// Closing its window runs the game's own handler, then is cancelled so the game goes on.
    /// </summary>
    public class TestGame : Main
    {
        private static readonly GameTime _frameTime = new GameTime(TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60));
        private static TestGame _game;

        public ModuleBase FirstModule { get; private set; }
        public int CloseRequests { get; private set; }
        public System.Windows.Forms.Form Form => (System.Windows.Forms.Form)System.Windows.Forms.Control.FromHandle(Window.Handle);
        public ModuleBase Module => (ModuleBase)Field("_currentModule").GetValue(this);
        public int TransitionEffect => (int)Field("_transitionEffect").GetValue(this);
        public static string SettingsFile => Path.Combine(FileHelper.GetFolder(string.Empty), "Settings.xml");

        public static TestGame Start()
        {
            if (_game == null)
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "MelkhiorTests" + Guid.NewGuid().ToString("N")));
                _game = new TestGame();
                _game.Initialize();
                _game.Form.Closing += (s, e) => { _game.CloseRequests++; e.Cancel = true; };
                _game.Frames(11);
                _game.FirstModule = _game.Module;
            }
            return _game;
        }

        public void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                Update(_frameTime);
                Draw(_frameTime);
            }
        }

        /// <summary>
        /// Switches as Main switches after a Goto, then lets the new module settle.
        /// </summary>
        public void Go(ModuleBase.Modules module)
        {
            typeof(Main).GetMethod("SwitchModule", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { module, false });
            Frames(10);
        }

        /// <summary>
        /// Presses and releases the key on the window, then runs a frame.
        /// </summary>
        public void Press(Keys key)
        {
            var args = new System.Windows.Forms.KeyEventArgs((System.Windows.Forms.Keys)key);
            typeof(System.Windows.Forms.Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { args });
            typeof(System.Windows.Forms.Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { args });
            Frames(1);
        }

        /// <summary>
        /// Presses the keys one after the other, a frame apart.
        /// </summary>
        public void Type(params Keys[] keys)
        {
            foreach (var key in keys)
            {
                Press(key);
                Frames(1);
            }
        }

        public void Shutdown()
        {
            typeof(Main).GetMethod("Shutdown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, null);
        }

        public static object Private(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static FieldInfo Field(string name)
        {
            return typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// Runs a program of this folder or the machine and gives what it printed.
        /// </summary>
        public static string Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
