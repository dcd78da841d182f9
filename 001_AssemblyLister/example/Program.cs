using System;
using AssemblyLister;

// Prints the full name of every loaded assembly and, deeply, of each one it references.
foreach (var assembly in Lister.AllAssemblies)
    Console.WriteLine(assembly.FullName);
