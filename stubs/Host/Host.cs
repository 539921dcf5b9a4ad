// Stand-in for the CAD host program: loads a subassembly DLL, creates the named class and calls it.
using System;
using System.Reflection;

class Host
{
    static void Main(string[] args)
    {
        object subassembly = Activator.CreateInstance(Assembly.LoadFrom(args[0]).GetType(args[1], true));
        foreach (string name in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            subassembly.GetType().GetMethod(name).Invoke(subassembly, null);
    }
}
