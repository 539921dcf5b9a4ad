/*
 * Finds a proxy assembly beside this assembly and rebuilds it from a text template in the host
 * executable's folder when it is missing or older than the template. It then loads the assembly,
 * creates one proxy instance and caches four reflected methods. The public instance methods
 * forward to those cached methods on that single shared proxy. All of this setup runs in the type
 * initializer, so it happens once per application domain before first use. If the setup fails, the
 * type stays unusable.
 */
using System;
using System.Reflection; 
using System.IO;  
using System.Windows.Forms; 
using System.CodeDom.Compiler; 
using Microsoft.CSharp;  

namespace Subassembly 
{ 
    class Graben_verbaut_Bettungstyp_3_gemaess_DINEN1610_V2021 
    { 
        static Graben_verbaut_Bettungstyp_3_gemaess_DINEN1610_V2021() 
        { 
            _subassemblyProxy = null; 
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // The dll lives beside this assembly, but the template comes from the running
            // executable's folder, so the two folders can differ.
            string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
            string dllPath = Path.Combine(currentFolder, "f2e4b51e0bcc48b7b4ed3597bf3724d2_Proxy.dll"); 
            string sysPath = Path.GetDirectoryName(Application.ExecutablePath); 
            string tplPath = Path.Combine(sysPath, "ProxyDllTemplate.tpl"); 

            //Determine whether the ProxyDll needed to be rebuilt, in the following two cases, the ProxyDll need to be rebuilt: 
            //case 1: The Proxy dll does not exist 
            //case 2: The template file is newer than the Proxy dll file, indicating the template has been edited and saved after the Proxy dll was generated. 
            bool bNeedRebuildProxyDll = false; 
            if (!File.Exists(dllPath)) 
            { 
                bNeedRebuildProxyDll = true; 
            } 
            else 
            { 
                if (File.Exists(tplPath)) 
                { 
                    DateTime dtDll = File.GetLastWriteTime(dllPath); 
                    DateTime dtTpl = File.GetLastWriteTime(tplPath); 

                    // A rebuild happens only when the dll is strictly older than the template;
                    // equal timestamps keep the dll. If the dll exists but the template does not,
                    // the existing dll is used unchanged.
                    if (dtDll < dtTpl) 
                    { 
                        bNeedRebuildProxyDll = true; 
                    } 
                } 
            } 
            if (bNeedRebuildProxyDll) 
            { 
                string srcCodeInTplFile = File.ReadAllText(tplPath);
                // The three placeholder tokens are replaced with this class's name, a file name
                // and a version string, so the generated proxy class matches the name looked up in
                // InitializeMethods.
                string srcCode = srcCodeInTplFile.Replace("%SubassemblyClassName_Proxy%", "Graben_verbaut_Bettungstyp_3_gemaess_DINEN1610_V2021"); 
                srcCode = srcCode.Replace("%XamlFileName_Proxy%", "f2e4b51e0bcc48b7b4ed3597bf3724d2"); 
                srcCode = srcCode.Replace("%Version_Proxy%", "13.2.1758.0"); 

                string winformsDll = "System.Windows.Forms.dll"; 
                string runtimeBinder = "Microsoft.CSharp.dll"; 
                string sysDll = "System.dll";
                // These three assemblies are the only references passed to the compiler, so the
                // template code can use types from them.
                string[] referenceAssemblies = { winformsDll, runtimeBinder, sysDll }; 

                // The stale dll is removed so the compiler writes a fresh file at the same path.
                if (File.Exists(dllPath)) 
                    File.Delete(dllPath); 

                CompileCodes(srcCode, referenceAssemblies, dllPath); 
            } 
            // Runs whether or not a rebuild happened, so every later call depends on the dll at
            // dllPath.
            InitializeMethods(dllPath); 
        } 

        private static void InitializeMethods(string dllFile) 
        { 
            try 
            { 
                Assembly proxyDll = Assembly.LoadFrom(dllFile);  
                // The true argument makes GetType throw if that fully qualified class is absent.
                // GetMethod returns null when no public method has the given name.
                Type TheProxyClass = proxyDll.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Graben_verbaut_Bettungstyp_3_gemaess_DINEN1610_V2021", true);
                _DrawMethod = TheProxyClass.GetMethod("Draw"); 
                _GetLogicalNamesMethod = TheProxyClass.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = TheProxyClass.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = TheProxyClass.GetMethod("GetOutputParameters");
                // Any failure while loading, reflecting or creating the instance is rethrown, so it
                // surfaces with its cause as a type initializer failure of this class.
                _subassemblyProxy = Activator.CreateInstance(TheProxyClass);  
            }
            catch (Exception)
            { 
                throw; 
            } 
        } 

        /// <summary>
        /// Compiles the source into a library at outputDLLPath. Any compiler error raises an
        /// ApplicationException carrying the error collection's text, but warnings alone do not
        /// stop it.
        /// </summary>
        static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath) 
        { 
            // The third argument turns on debug information. GenerateInMemory stays false, so the
            // output is written to outputDLLPath instead of
            // being kept only in memory.
            CompilerParameters compilerParameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true); 
            compilerParameters.GenerateExecutable = false; 
            using (CSharpCodeProvider objCSharpCodeProvider = new CSharpCodeProvider()) 
            { 
                CompilerResults cr = objCSharpCodeProvider.CompileAssemblyFromSource(compilerParameters, sourceCodes); 

                if (cr.Errors.HasErrors) 
                { 
                    throw new System.ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString()); 
                } 
            } 
        } 

        /// <summary>
        /// Invokes with no arguments on the shared proxy and discards any return value. Exceptions
        /// from the proxy arrive wrapped in TargetInvocationException.
        /// </summary>
        public void Draw()
        { 
            _DrawMethod.Invoke(_subassemblyProxy, null); 
        } 
		public void GetLogicalNames()
        { 
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null); 
        } 
		public void GetOutputParameters()
        { 
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null); 
        } 
		public void GetInputParameters()
        { 
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null); 
        } 
        /// <summary>
        /// Set only by the static constructor and shared by every instance of this class.
        /// </summary>
        private static object _subassemblyProxy;
        private static System.Reflection.MethodInfo _DrawMethod;
        private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
        private static System.Reflection.MethodInfo _GetInputParametersMethod;
        private static System.Reflection.MethodInfo _GetOutputParametersMethod;
    } 
}
