namespace common
{
    /// <summary>
    /// Version record. Every field, including version, is plain text.
    /// </summary>
    public class SoftwareVersion
    {
        public string softwarename="";
        public string version="";
        public string updatetype="";
        public string downloadrul="";
    }
}
