/*
 * Serializable data record for one user event: its type, resource, HUD icon and priority, info
 * dialog timeout, panel background, linked campaign and gacha box, and prerequisites.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jallatro.Data.Config
{
  [Serializable]
  public class UserEventConfig
  {
    public string name;

    public UserEventType type;

    public string resourceType;

    public string hudIconPath;

    public int hudIconPriority;

    public int infoDialogTimeoutPeriod;

    public string panelBackgroundPath;

    public string campaignName;

    public string gachaBoxName;

    public List<Dictionary<string, object>> prereqs;
  }
}
