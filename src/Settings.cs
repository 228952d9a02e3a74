/*
 * Holds the client's tunable values as static fields and persists some of them to an XML file in
 * the per-user settings folder that Platform provides. Load reads the file's single settings
 * element and turns each attribute back into a field, using a fallback string when an attribute is
 * missing. Save writes the same attributes back, retrying when the file is locked. The rest of the
 * client reads the fields directly, so a value takes effect as soon as Load assigns it. Key
 * bindings and the metadata block are never written by Save and keep their initializers.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Core.Display;
using BELRIRA.Core.Utilities;

namespace BELRIRA
{
    internal static class Settings
    {
        // Defaults don't mean much as they are immediately overwritten with player's settings from the file.
        // However, the defaults (if any invalid values are found) determine values for new players.

        // Gameplay Settings
        internal const int HelpBitDungeonChatModal = 1 << 11; // 2048

        // Key Control Timings
        internal const float PauseBeforeKeyPressRepeatSeconds = 0.600f;  // 3x slower than Windows defaults.
        internal const float PauseBetweenKeyPressRepeatSeconds = 0.080f; // 3x slower than Windows defaults.
        internal const float TimerUpdateFrequencySeconds = 0.1f;

        // Server
        internal static string ServerIP = "203.0.113.10"; // the serverIP attribute of settings.xml overrides it
        internal const string ServerIPLocal = "127.0.0.1";
        internal const int ServerPort = 46244;
        internal const int ServerPortDev = 46254;
        internal const float SecondsUntilAfk = 600f;

        // Saving
        private const int NumberOfRetries = 3;
        private const int DelayOnRetry = 100;

        // Persistent Settings (get overwritten with players settings if settings file is successfully loaded)
        internal static bool SaveSettingsOnExit = true;
        internal static string AccountName = string.Empty;
        internal static bool SoundEffectsOn = true;
        internal static int SoundEffectsVolume = 80;
        internal static bool MusicOn = true;
        internal static int MusicVolume = 80;
        internal static bool DungeonChatModal = false;
        internal static int MaxChatMessagesSavedInHistory = 200;
        internal static int MaxChatMessagesSavedInSingleView = 60;
        internal static bool UseNewSoundtrack = true;
        internal static bool UseNewHiResUiInDungeon = true;
        internal static int HelpPrompts = 0;
        internal static bool StreamerMode = false;
        internal static bool SavePassword = false;
        internal static string SavedPassword = null;
        internal static bool ShowSpeedRunClock = false;
        internal static string PatchSite = null; // replaces Platform.Website when set (a stand-in patch server)

        // Keys
        internal static Keys KeyForward = Keys.W;
        internal static Keys KeyBack = Keys.S;
        internal static Keys KeyLeft = Keys.A;
        internal static Keys KeyRight = Keys.D;
        internal static Keys KeyTurnLeft = Keys.Q;
        internal static Keys KeyTurnRight = Keys.E;
        internal static Keys KeyWindowCharacter = Keys.C;
        internal static Keys KeyWindowEquipment = Keys.V;
        internal static Keys KeyWindowInventory = Keys.I;
        internal static Keys KeyWindowMap = Keys.M;
        internal static Keys KeyWindowSpells = Keys.P;
        internal static Keys KeyWindowSkills = Keys.K;
        internal static Keys KeyWindowOptions = Keys.O;
        internal static Keys KeyAttack = Keys.A;
        internal static Keys KeyFlee = Keys.F;
        internal static Keys KeyHeal = Keys.H;
        internal static Keys KeyRepeatLastSpell = Keys.R;
        internal static Keys KeyTimeClock = Keys.T;
        internal static Keys[] KeysThatGenerateRepeatPressEvents =
        {
            Keys.Back, Keys.Delete,
            Keys.Left, Keys.Right, Keys.Up, Keys.Down,
        };

        // Metadata / Non-Saved Settings
        internal static bool AnimationOn = true;
        internal static bool UIMovementDisabled = true;
        internal static bool LogPackets = Platform.IsDebugBuild;
        internal static float FaderTime = 0.4f;
        internal static float ClickSeconds = 0.2f;
        internal static float DoubleClickSeconds = 0.4f;
        internal static float CaratBlinksSeconds = 0.333f;
        internal static Keys KeyAccept = Keys.P;
        internal static Keys KeyCancel = Keys.O;

        // Derived Settings
        private static float _ScaleFactor = 2.0f;
        /// <summary>
        /// Both accessors clamp into ResolutionOutput's range. The getter repeats the clamp so that
        /// a field initializer, or a range that changed after the last set, still yields an
        /// in-range value. For example, a stored value below ScaleFactorMin is rewritten to
        /// ScaleFactorMin on the next read.
        /// </summary>
        internal static float ScaleFactor
        {
            get
            {
                if (_ScaleFactor < ResolutionOutput.ScaleFactorMin)
                { _ScaleFactor = ResolutionOutput.ScaleFactorMin; }
                if (_ScaleFactor > ResolutionOutput.ScaleFactorMax)
                { _ScaleFactor = ResolutionOutput.ScaleFactorMax; }
                return _ScaleFactor;
            }
            set
            {
                _ScaleFactor = value;
                if (_ScaleFactor < ResolutionOutput.ScaleFactorMin)
                { _ScaleFactor = ResolutionOutput.ScaleFactorMin; }
                if (_ScaleFactor > ResolutionOutput.ScaleFactorMax)
                { _ScaleFactor = ResolutionOutput.ScaleFactorMax; }
            }
        }
        internal static bool AllowFullScreen = true;
        internal static bool IsFullScreen = false;
        internal static bool IsHiResMode = false;

        // Save Settings

        internal static void Save()
        {
            // With SaveSettingsOnExit off, Save does nothing and the file on disk stays as last
            // written.
            if (!SaveSettingsOnExit) { return; }
            // The folder is created on demand because StreamWriter does not create missing
            // directories.
            if (!Directory.Exists(Platform.PathLocalSettings)) { Directory.CreateDirectory(Platform.PathLocalSettings); }
            string settingsFile = Path.Combine(Platform.PathLocalSettings, "settings.xml");
            // Each attempt writes the whole file beside it, then moves it over settings.xml, so a
            // process loading it meanwhile (the local client app the launcher starts as it exits)
            // reads the old or the new file, never a half-written one. An IOException, such as another process
            // holding the file, waits DelayOnRetry milliseconds and tries again, up to
            // NumberOfRetries attempts. A successful pass reaches the break and leaves the loop.
            // Other exception types are not caught here and go to the caller.
            for (int i = 0; i < NumberOfRetries; i++)
            {
                try
                {
                    // The file may hold the saved password, so on Unix only its owner may read it.
                    using (StreamWriter sw = new StreamWriter(settingsFile + ".tmp", new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.Write, UnixCreateMode = OperatingSystem.IsWindows() ? null : UnixFileMode.UserRead | UnixFileMode.UserWrite }))
                    {
                        XmlTextWriter writer = new XmlTextWriter(sw) { Formatting = Formatting.Indented, IndentChar = ' ', Indentation = 2 };
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("settings");
                        // Values are written with ToString, so booleans appear as True or False,
                        // which bool.TryParse in Load reads back. The float is formatted with the
                        // current culture, and Load parses it with the current culture as well.
                        writer.WriteAttributeString("accountName", AccountName.ToString());
                        writer.WriteAttributeString("sfxOn", SoundEffectsOn.ToString());
                        writer.WriteAttributeString("sfxVolume", SoundEffectsVolume.ToString());
                        writer.WriteAttributeString("musicOn", MusicOn.ToString());
                        writer.WriteAttributeString("musicVolume", MusicVolume.ToString());
                        writer.WriteAttributeString("soundtrackNew", UseNewSoundtrack.ToString());
                        writer.WriteAttributeString("helpPrompts", HelpPrompts.ToString());
                        // This is read through the clamping getter, so the saved value lies within
                        // the resolution range at the time of saving.
                        writer.WriteAttributeString("newScaleFactor", ScaleFactor.ToString());
                        writer.WriteAttributeString("dungeonChatModal", DungeonChatModal.ToString());
                        writer.WriteAttributeString("streamerMode", StreamerMode.ToString());
                        writer.WriteAttributeString("savePassword", SavePassword.ToString());
                        // The attribute gets the stored password only while SavePassword is true;
                        // otherwise null is passed as its value.
                        writer.WriteAttributeString("savedPassword", SavePassword ? SavedPassword : null);
                        writer.WriteAttributeString("patchSite", PatchSite);
                        writer.WriteAttributeString("serverIP", ServerIP);
                        writer.WriteEndElement();
                        // Close flushes the XML writer into the StreamWriter before the using
                        // block disposes the stream.
                        writer.Close();
                    }
                    File.Move(settingsFile + ".tmp", settingsFile, true);
                }
                catch (IOException) when (i < NumberOfRetries - 1)
                {
                    Thread.Sleep(DelayOnRetry);
                    continue;
                }
                break;
            }
        }

        // Load Settings

        internal static void Load()
        {
            string settingsFile = Path.Combine(Platform.PathLocalSettings, "settings.xml");
            // A first run with no file keeps every field at its initializer, which is how new
            // players get their values.
            if (!File.Exists(settingsFile)) { return; }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(settingsFile);
                // If the root element is not named settings this is null, the next line throws,
                // and the catch below turns that into a warning. XmlElement.GetAttribute returns
                // an empty string for an absent attribute, and GetAttributeText maps that to the
                // fallback.
                XmlElement playerNode = xmlDocument["settings"];
                AccountName = GetAttributeText(playerNode.GetAttribute("accountName"), string.Empty);
                // TryParse always assigns its out field. A missing attribute uses the fallback
                // text, but a present value that fails to parse sets the field to false or 0. For
                // example, sfxVolume="loud" gives SoundEffectsVolume 0, not the fallback 100.
                bool.TryParse(GetAttributeText(playerNode.GetAttribute("sfxOn"), "True"), out SoundEffectsOn);
                // Fallbacks can differ from the field initializers: a file without sfxVolume gives
                // 100 even though the initializer is 80, and a missing musicVolume gives 90.
                int.TryParse(GetAttributeText(playerNode.GetAttribute("sfxVolume"), "100"), out SoundEffectsVolume);
                bool.TryParse(GetAttributeText(playerNode.GetAttribute("musicOn"), "True"), out MusicOn);
                int.TryParse(GetAttributeText(playerNode.GetAttribute("musicVolume"), "90"), out MusicVolume);
                bool.TryParse(GetAttributeText(playerNode.GetAttribute("soundtrackNew"), "True"), out UseNewSoundtrack);
                int.TryParse(GetAttributeText(playerNode.GetAttribute("helpPrompts"), "0"), out HelpPrompts);
                // The value is parsed into a local and assigned through the property so that it
                // gets clamped. An unparsable value becomes 0 and is then raised to
                // ScaleFactorMin.
                float.TryParse(GetAttributeText(playerNode.GetAttribute("newScaleFactor"), "1.5"), out float scale);
                ScaleFactor = scale;
                bool.TryParse(GetAttributeText(playerNode.GetAttribute("dungeonChatModal"), "false"), out DungeonChatModal);
                bool.TryParse(GetAttributeText(playerNode.GetAttribute("streamerMode"), "false"), out StreamerMode);
                bool.TryParse(GetAttributeText(playerNode.GetAttribute("savePassword"), "false"), out SavePassword);
                // SavedPassword is replaced only when saving is enabled; otherwise it keeps its
                // current value.
                if (SavePassword)
                {
                    SavedPassword = GetAttributeText(playerNode.GetAttribute("savedPassword"), null);
                }
                PatchSite = GetAttributeText(playerNode.GetAttribute("patchSite"), null);
                if (PatchSite != null) { Platform.PathPatchServer = Platform.PathPatchServer.Replace(Platform.Website, PatchSite); }
                ServerIP = GetAttributeText(playerNode.GetAttribute("serverIP"), ServerIP);
            }
            catch (Exception x)
            {
                Tracer.Warn("Error loading settings.xml: " + x.Message);
            }
        }

        /// <summary>
        /// Treats null and empty the same way, returning defaultValue for either.
        /// </summary>
        private static string GetAttributeText(string attr, string defaultValue)
        {
            return string.IsNullOrEmpty(attr) ? defaultValue : attr;
        }

    }
}
