/*
 * Text holder for one attribute row: icon name, attribute label, and the current, upgrade and
 * modifier value texts. The three-argument constructor fills only the label, icon and current
 * value, leaving the upgrade and modifier texts null. ToString prints all five fields.
 */
using System;
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Utils;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class InfoAttributeModel
	{
		public string iconName;
		public string attributeNameText;
		public string currentValueText;
		public string upgradeValueText;
		public string modifierValueText;

		public InfoAttributeModel() { }

		public InfoAttributeModel(string attributeNameText, string iconName, string currentValueText) {
			this.attributeNameText = attributeNameText;
			this.iconName = iconName;
			this.currentValueText = currentValueText;
		}

		public override string ToString() {
			return "<InfoAttributeModel attributeNameText " + attributeNameText + " iconName " + iconName + " currentValueText " + currentValueText + " upgradeValueText " + upgradeValueText + " modifierValueText " + modifierValueText + ">";
		}
	}
}
