// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Toolbox.Core.Helpers
{
    public class AssemblyInfo
    {
        private readonly Assembly _assembly;

        public AssemblyInfo(Assembly assembly)
        {
            _assembly = assembly;
        }

        public string AssemblyDirectory
        {
            get { return Path.GetDirectoryName(_assembly.Location); }
        }

        public string AssemblyVersion
        {
            get { return _assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// The name of the method that calls this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCurrentMethod()
        {
            return new StackFrame(1).GetMethod().Name;
        }
    }
}
