using System.Reflection;

namespace ACE.CGCommon
{
    /// <summary>
    /// Name and file version of an assembly (the program's exe); FileVersion is sent to the server
    /// at initRequest.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly a)
        {
            Name = a.GetName().Name;
            AssemblyFileVersionAttribute attr = a.GetCustomAttribute<AssemblyFileVersionAttribute>();
            FileVersion = attr != null ? attr.Version : a.GetName().Version.ToString();
        }

        public string Name { get; private set; }
        public string FileVersion { get; private set; }
    }
}
