// Stand-in for the host's proxy template: each method prints its name and the filled placeholders.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        const string Info = " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%";
        public void Draw() { Console.WriteLine("Draw" + Info); }
        public void GetLogicalNames() { Console.WriteLine("GetLogicalNames" + Info); }
        public void GetInputParameters() { Console.WriteLine("GetInputParameters" + Info); }
        public void GetOutputParameters() { Console.WriteLine("GetOutputParameters" + Info); }
    }
}
