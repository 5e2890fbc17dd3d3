/*
 * Resolves assemblies the runtime could not find by scanning the folder of the executing assembly
 * for a .dll whose file name matches the requested simple name, then loading the first match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace TELTAFEN
{
    class AssemblyResolver
    {
        public static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                string resolveFolder = Path.GetDirectoryName(executingAssembly.Location);
                if (resolveFolder is null)
                {
                    return null;
                }
                string assemblyName = new AssemblyName(args.Name).Name;
                
                IEnumerable<string> dllFiles = Directory.EnumerateFiles(resolveFolder, "*.dll");
                
                foreach (string dllFileName in dllFiles)
                {
                    // String equality is case-sensitive, so foo.dll does not satisfy a request for
                    // Foo.
                    if(assemblyName == Path.GetFileNameWithoutExtension(dllFileName))
                    {
                        return Assembly.LoadFile(dllFileName);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable folder or a load error, is shown to the user
                // and then reported as unresolved with null.
                MessageBox.Show(ex.Message + "CurrentDomainOnAssemblyResolve Exception");
                return null;
            }
        }
    }
}
