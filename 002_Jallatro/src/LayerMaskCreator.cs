/*
 * Builds a LayerMask from layer names by reading each name, upper-cased, as a public field of
 * Layers cast to int. Unknown names are skipped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;


public class LayerMaskCreator
{
  public List<string> LayersToMask;

  public LayerMask Create()
  {
    LayerMask mask = (LayerMask)0;
    if (LayersToMask == null)
    {
      return mask;
    }

    for(int i=0; i<LayersToMask.Count; i++)
    {
      string layerAsString = LayersToMask[i];
      
      int layerToMask = GetLayerFromString(layerAsString);
      if (layerToMask < 0)
        continue;
      // Masking to 0..31 keeps the shift inside an int; layer 8 becomes 256.
      int bitMask = (1 << (layerToMask & 0x1F));
      mask = (LayerMask)(((int)mask) | bitMask);
    }

    return mask;
  }

  private int GetLayerFromString(string layerAsString)
  {
    Type layerType = typeof(Layers);
    FieldInfo field = layerType.GetField(layerAsString.ToUpper());
    if (field == null)
      return -1;

    return (int)field.GetValue(null);
  }
}
