// Stand-in for the COM "Windows Script Host Object Model" (IWshRuntimeLibrary): WshShell.CreateShortcut
// and IWshShortcut, the members the label designer calls. Save() writes a Windows shell link (.lnk)
// in the MS-SHLLINK format: a header, a LinkInfo holding the absolute target path, and the
// description, working directory, arguments and icon location as string data.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string path;

        public WshShortcut(string path)
        {
            this.path = path;
        }

        public string TargetPath { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public int WindowStyle { get; set; } = 1;
        public string Description { get; set; } = "";
        public string IconLocation { get; set; } = "";
        public string Arguments { get; set; } = "";

        private const int HasLinkInfo = 0x2, HasName = 0x4, HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;

        public void Save()
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // ShellLinkHeader
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(HasLinkInfo | HasName | HasWorkingDir | HasArguments | HasIconLocation | IsUnicode);
                w.Write(0);                 // FileAttributes
                w.Write(new byte[24]);      // creation, access, write times
                w.Write(0);                 // FileSize
                string icon = IconLocation;
                int iconIndex = 0;
                int comma = icon.LastIndexOf(',');
                if (comma > 0 && int.TryParse(icon.Substring(comma + 1), out iconIndex))
                {
                    icon = icon.Substring(0, comma);
                }
                w.Write(iconIndex);
                w.Write(WindowStyle);
                w.Write((short)0);          // HotKey
                w.Write(new byte[10]);      // reserved

                // LinkInfo: VolumeID (fixed drive, no label) and the local base path
                byte[] basePath = Encoding.Default.GetBytes(TargetPath + "\0");
                const int headerSize = 0x1C, volumeIdSize = 0x11;
                w.Write(headerSize + volumeIdSize + basePath.Length + 1);
                w.Write(headerSize);
                w.Write(1);                 // VolumeIDAndLocalBasePath
                w.Write(headerSize);        // VolumeIDOffset
                w.Write(headerSize + volumeIdSize);
                w.Write(0);                 // CommonNetworkRelativeLinkOffset
                w.Write(headerSize + volumeIdSize + basePath.Length);
                w.Write(volumeIdSize);
                w.Write(3);                 // DRIVE_FIXED
                w.Write(0);                 // DriveSerialNumber
                w.Write(0x10);              // VolumeLabelOffset
                w.Write((byte)0);           // empty label
                w.Write(basePath);
                w.Write((byte)0);           // empty CommonPathSuffix

                foreach (string text in new[] { Description, WorkingDirectory, Arguments, icon })
                {
                    w.Write((short)text.Length);
                    w.Write(Encoding.Unicode.GetBytes(text));
                }
                w.Write(0);                 // TerminalBlock
            }
        }
    }
}
