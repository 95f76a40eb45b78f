// Plain stand-in for the CAD host's application object and its options (namespace Inventor).
// The host is a whole CAD system and is not rebuilt: whoever plays the host (the example or a
// test) sets what the host would supply, and the library reads it back.
using System;

namespace Inventor
{
    public enum ContentCenterAccessOptionEnum
    {
        DesktopContent,
        ServerContent
    }

    public class Application
    {
        public GeneralOptions GeneralOptions { get; set; } = new GeneralOptions();
        public ContentCenterOptions ContentCenterOptions { get; set; } = new ContentCenterOptions();
        public ContentCenter ContentCenter { get; set; } = new ContentCenter();
        public SoftwareVersion SoftwareVersion { get; set; } = new SoftwareVersion();
        public int MainFrameHWND { get; set; }
        public int Locale { get; set; } = 1033;
        public HelpManager HelpManager { get; set; } = new HelpManager();
        public CommandManager CommandManager { get; set; } = new CommandManager();
        public FileLocations FileLocations { get; set; } = new FileLocations();
        public string AllUsersAppDataPath { get; set; } = "";
        public string CurrentUserAppDataPath { get; set; } = "";
    }

    public class GeneralOptions
    {
        public int TextSize { get; set; } = 8;
        public string TextAppearance { get; set; } = "Tahoma";
    }

    public class ContentCenterOptions
    {
        public ContentCenterAccessOptionEnum AccessOption { get; set; }
        public string DataLocation { get; set; } = "";
        public bool CheckFamiliesUpdates { get; set; }

        public void GetAccessOption(out ContentCenterAccessOptionEnum accessOption, out string dataLocation)
        {
            accessOption = AccessOption;
            dataLocation = DataLocation;
        }
    }

    public class SoftwareVersion
    {
        public string DisplayVersion { get; set; } = "";
        public int Major { get; set; }
        public int Minor { get; set; }
        public int ServicePack { get; set; }
        public int BuildIdentifier { get; set; }
    }

    public class FileLocations
    {
        public string ContentCenterPath { get; set; } = "";
    }

    /// <summary>Records the help file and topic the library asked for.</summary>
    public class HelpManager
    {
        public string LastHelpFile { get; private set; }
        public string LastTopic { get; private set; }

        public void DisplayHelpTopic(string helpFile, string topic)
        {
            LastHelpFile = helpFile;
            LastTopic = topic;
        }
    }
}
