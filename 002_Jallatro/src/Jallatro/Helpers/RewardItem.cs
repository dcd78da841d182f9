/*
 * Serializable reward entry holding only a name, defaulting to "RewardItem".
 */
using System;

namespace Jallatro.Helpers
{
  [Serializable]
  public class RewardItem
  {
    public string name = "RewardItem";
  }
}
