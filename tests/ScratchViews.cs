using System.IO;
using UnityEngine;
using Xunit;
public class ScratchViews
{
    [Fact]
    public void LoadAll()
    {
        var root = UnityEngine.StandIn.Engine.ResourcesPath;
        foreach (var f in Directory.GetFiles(root, "*.prefab.json", SearchOption.AllDirectories))
        {
            var p = Path.GetRelativePath(root, f).Replace('\\','/'); p = p.Substring(0, p.Length - ".prefab.json".Length);
            var go = Resources.Load<GameObject>(p);
            System.Console.WriteLine(p + " -> " + (go == null ? "NULL" : go.name + " comps=" + go.GetComponents<Component>().Length + " kids=" + go.transform.childCount));
        }
        var u = Resources.Load<GameObject>("Units/Order_Paladin").GetComponent<AbilitySet>();
        System.Console.WriteLine("abilities " + u.abilities.Length + " " + u.abilities[0].abilityTemplate + " " + u.abilities[0].abilityTemplate.FsmTemplate.name);
    }
}
