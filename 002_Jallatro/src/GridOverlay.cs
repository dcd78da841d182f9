/*
 * Draws a wireframe grid with immediate-mode GL lines after the camera renders: an optional fine
 * sub grid, an optional coarser main grid over the same box, and a flat highlight rectangle on
 * top. OnPostRender builds one line material the first time it is needed, opens a single GL.LINES
 * batch, and calls DrawGrid once per enabled layer. All segments of the three layers therefore go
 * out inside one Begin/End pair.
 */
using UnityEngine;

public class GridOverlay : MonoBehaviour
{
  public Vector3 origin = Vector3.zero;
  public int gridSizeX;
  public int gridSizeY;
  public int gridSizeZ;
  public float offsetY;
  public bool showMain = true;
  public Color mainColor = new Color(0, 1, 0, 1);
  public bool showSub = false;
  public Color subColor = new Color(0, 0.5f, 0, 1);
  public float mainStep;
  public float subStep;
  public Vector3 highlightOrigin = Vector3.zero;
  public int highlightGridSizeX;
  public int highlightGridSizeZ;
  public Color highlightColor = new Color(0, 1, 1, 1);
  public float highlightStep;
  Material m_lineMaterial;

  void CreateLineMaterial()
  {
    // The material is built only once; HideAndDontSave keeps it and its shader out of the
    // hierarchy and out of saved scenes.
    if (!m_lineMaterial)
    {
      m_lineMaterial = new Material(Shader.Find("Lines/Colored Blended"));
      m_lineMaterial.hideFlags = HideFlags.HideAndDontSave;
      m_lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
    }
  }

  void OnPostRender()
  {
    CreateLineMaterial();

    // set the current material
    m_lineMaterial.SetPass(0);

    GL.Begin(GL.LINES);

    if (showSub)
    {
      DrawGrid(origin, offsetY, gridSizeX, gridSizeY, gridSizeZ, subStep, subColor);
    }

    if (showMain)
    {
      DrawGrid(origin, offsetY, gridSizeX, gridSizeY, gridSizeZ, mainStep, mainColor);
    }

    // The highlight needs both extents to be nonzero. It is drawn last with a height of 0, so it
    // is one flat layer at offsetY above the other grids.
    if (highlightGridSizeX != 0 && highlightGridSizeZ != 0)
    {
      DrawGrid(highlightOrigin, offsetY, highlightGridSizeX, 0, highlightGridSizeZ, highlightStep, highlightColor);
    }
    
    GL.End();
  }

  void DrawGrid(Vector3 origin, float offsetY, int sizeX, int sizeY, int sizeZ, float step, Color color)
  {

    // A non-positive step would never advance the loops below.
    if (step <= 0)
    {
      return;
    }

    GL.Color(color);

    float maxX = origin.x + sizeX;
    float minyDrawY = origin.y + offsetY;
    float maxyDrawY = minyDrawY + sizeY;

    float maxZ = origin.z + sizeZ;
    // Example: origin (0,0,0), sizes 2, 0, 2 and step 1 give one pass at y = offsetY, with z lines
    // at 0, 1 and 2 and x lines at 0, 1 and 2, each spanning the full 0..2 width.
    for (float y = minyDrawY; y <= maxyDrawY; y += step)
    {

      for (float z = origin.z; z <= maxZ; z += step)
      {
        // Under GL.LINES, each pair of Vertex3 calls makes one segment.
        GL.Vertex3(origin.x, y, z);
        GL.Vertex3(maxX, y, z);
      }

      for (float x = origin.x; x <= maxX; x += step)
      {
        GL.Vertex3(x, y, origin.z);
        GL.Vertex3(x, y, maxZ);
      }
    }

    //draw vertical lines..
    if (sizeY > 0)
    {
      for (float z = origin.z; z <= maxZ; z += step)
      {
        for (float x = origin.x; x <= maxX; x += step)
        {
          GL.Vertex3(x, origin.y + offsetY, z);
          GL.Vertex3(x, maxyDrawY, z);
        }
      }
    }
  }
}
