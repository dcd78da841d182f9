/*
 * Guild boss battle state built from a Parse object. Scalar fields are copied only when their keys
 * exist and keep their defaults otherwise. Member data arrives as pairs that the constructor folds
 * into per-member collections. All three collections are created even when their keys are absent,
 * so callers get empty collections rather than null.
 */
using System;
using System.Collections.Generic;
using Parse;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GuildBossBattleModel
	{
		public string objectId;

		public DateTime kickoff; // the date on which the boss is available

		public string name;

		public float progress; // the current progress of the boss, based off champ score

		public bool victory; // flag for whether or not their guild was able to defeat the boss

		public DateTime completed; // when the battle was completed

		public Dictionary<string, float> memberProgress;

		public Dictionary<string, List<int>> memberBattles;

		public List<string> memberClaims;

		public GuildBossBattleModel(ParseObject parseObject)
		{
			objectId = parseObject.ObjectId;

			if(parseObject.ContainsKey("kickoff")) {
				kickoff = parseObject.Get<DateTime>("kickoff");
			}

			if(parseObject.ContainsKey("name")) {
				name = parseObject.Get<string>("name");
			}

			if(parseObject.ContainsKey("progress")) {
				progress = parseObject.Get<float>("progress");
			}

			if(parseObject.ContainsKey("victory")) {
				victory = parseObject.Get<bool>("victory");
			}

			if(parseObject.ContainsKey("completed")) {
				completed = parseObject.Get<DateTime>("completed");
			}

			memberProgress = new Dictionary<string, float>();
			if(parseObject.ContainsKey("memberProgress")) {
				// Each entry is a [memberObjectId, amount] pair, and amounts for a repeated id are
				// summed: (a, 1.5) and (a, 2) give a -> 3.5. Amounts pass through ToString and
				// float.Parse, so they follow the current culture's number format.
				IList<IList<object>> memberProgressCollection = parseObject.Get<IList<IList<object>>>("memberProgress");
				foreach(IList<object> mp in memberProgressCollection) {
					string memberObjectId = mp[0].ToString();
					float progressAmount = float.Parse(mp[1].ToString());

					if(memberProgress.ContainsKey(memberObjectId)) {
						memberProgress[memberObjectId] += progressAmount;
					} else {
						memberProgress.Add(memberObjectId, progressAmount);
					}
				}
			}

			memberBattles = new Dictionary<string, List<int>>();
			if(parseObject.ContainsKey("memberBattles")) {
				// Pairs are [memberObjectId, battle number]. Each number is appended in arrival
				// order, keeping duplicates: (a, 1) and (a, 3) give a -> [1, 3].
				IList<IList<object>> memberBattlesCollection = parseObject.Get<IList<IList<object>>>("memberBattles");
				foreach(IList<object> mb in memberBattlesCollection) {
					string memberObjectId = mb[0].ToString();
					int battleNumber = int.Parse(mb[1].ToString());

					if(memberBattles.ContainsKey(memberObjectId)) {
						memberBattles[memberObjectId].Add(battleNumber);
					} else {
						List<int> battles = new List<int>();
						battles.Add(battleNumber);
						memberBattles.Add(memberObjectId, battles);
					}
				}
			}

			memberClaims = new List<string>();
			if(parseObject.ContainsKey("memberClaims")) {
				IList<object> memberClaimsCollection = parseObject.Get<IList<object>>("memberClaims");
				// The foreach casts each element to string, so a non-string entry throws
				// InvalidCastException.
				foreach(string mc in memberClaimsCollection) {
					memberClaims.Add(mc);
				}
			}
		}

		/// <summary>
		/// Summary text that leaves out the three member collections.
		/// </summary>
		public override string ToString()
		{
			string str = GetType().Name + "(";
			str += "objectId = " + objectId;
			str += ", name = " + name;
			str += ", kickoff = " + kickoff;
			str += ", progress = " + progress;
			str += ", victory? = " + victory;
			str += ", completed = " + completed;
			str += ")";

			return str;
		}
	}
}
