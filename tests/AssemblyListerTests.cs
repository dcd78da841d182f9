/*
 * Checks that Lister.AllAssemblies holds this test assembly and one it reaches only through its
 * references, repeats no full name, and gives the same count when enumerated a second time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AssemblyLister;
using Xunit;

public class AssemblyListerTests
{
    [Fact]
    public void ListsEveryLoadedAssemblyAndWhatItReferencesOnce()
    {
        var names = Lister.AllAssemblies.Select(a => a.FullName).ToList();
        var self = typeof(AssemblyListerTests).Assembly;
        var direct = new HashSet<string>(self.GetReferencedAssemblies().Select(r => r.FullName));
        // A name that only a direct reference refers to, so listing it means following references
        // one level further; First throws if no such name exists.
        var onlyThroughAnother = self.GetReferencedAssemblies()
            .SelectMany(r => Assembly.Load(r).GetReferencedAssemblies())
            .Select(r => r.FullName)
            .First(n => !direct.Contains(n) && n != self.FullName);

        Assert.Contains(self.FullName, names);
        Assert.Contains(onlyThroughAnother, names);
        Assert.Equal(names.Count, names.Distinct().Count());
    }

    [Fact]
    public void ListsTheAssembliesAgainWhenEnumeratedAgain()
    {
        var all = Lister.AllAssemblies;
        int first = all.Count();
        Assert.Equal(first, all.Count());
    }
}
