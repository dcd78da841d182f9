/*
 * Lists every assembly loaded in the current app domain plus, recursively, every referenced
 * assembly that can be loaded, each listed once by full name. The property shares one set of seen
 * names across all the roots it walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AssemblyLister
{
    public static class Lister
    {
        public static IEnumerable<Assembly> AllAssemblies
        {
            get
            {
                // The one-element sequence delays creating the seen set until enumeration, so each
                // enumeration starts with an empty set and yields the full list again.
                return Enumerable.Repeat(0, 1).SelectMany(_ => {
                    var seen = new HashSet<String>();
                    return AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(asm => {
                            return asm.DeepWalkReferences(seen);
                        });
                });
            }
        }

        /// <summary>
        /// Returns the assembly and a enumeration of all assemblies it references
        /// </summary>
        static IEnumerable<Assembly> DeepWalkReferences(this Assembly assembly, HashSet<String> seen = null)
        {
            seen = seen ?? new HashSet<String>();
            // Add returns false for an already visited name, which stops cycles and duplicates.
            if (!seen.Add(assembly.FullName))
                return new Assembly[] { };

            var assemblies = new List<Assembly> {assembly};

            foreach (var dependency in assembly.GetReferencedAssemblies())
            {
                if(seen.Contains(dependency.FullName))
                    continue;
                Assembly dependentAssembly;
                // A reference that cannot be found, loaded, or read as a valid image is skipped;
                // other exceptions propagate.
                try
                {
                    dependentAssembly = Assembly.Load(dependency.FullName);
                }
                catch (System.IO.FileNotFoundException)
                {
                    continue;
                }
                catch (System.IO.FileLoadException)
                {
                    continue;
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                // Passing the same set down lets later branches skip names added by earlier ones.
                assemblies.AddRange(DeepWalkReferences(dependentAssembly, seen));
            }
            return assemblies;
        }
    }
}
