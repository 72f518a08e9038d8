// Stand-in for mod.io's ModIO.ModProfile and the types it holds: plain data of a mod on the mod.io server.
using UnityEngine;

namespace ModIO
{
    public enum ModVisibility
    {
        Hidden = 0,
        Public = 1
    }

    public enum LogoSize
    {
        Thumbnail_640x360,
        Thumbnail_1280x720
    }

    public class ModProfile
    {
        public int id;
        public string name;
        public ModVisibility visibility;
        public ModTag[] tags = new ModTag[0];
        public UserProfile submittedBy = new UserProfile();
        public Modfile currentBuild = new Modfile();
    }

    public class ModTag
    {
        public string name;
    }

    public class UserProfile
    {
        public string username;
    }

    public class Modfile
    {
        public int id;
        public string version;
        public long dateAdded;
        public long fileSize;
    }

    public class WebRequestError
    {
        public string errorMessage;

        public override string ToString() => errorMessage;
    }
}
