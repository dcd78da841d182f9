/*
 * Collects campaign map waypoints in the order they are added and passes them, with eight steps,
 * to Interpolate.NewCatmullRom to get a smoothed path as a list.
 */
using UnityEngine;
using System.Collections.Generic;
using URandom = UnityEngine.Random;
using m_Random = System.Random;
using System.Linq;

public class CampaignPathCurver 
{
	private List<Vector3> m_nodes = new List<Vector3>();

    public void AddNode(Vector3 node)
    {
        m_nodes.Add(node);
    }

	public List<Vector3> GeneratePath( int count = 5 )
	{
		int steps = 8;
        return Interpolate.NewCatmullRom(m_nodes.ToArray(), steps, false).ToList();
	}
}
