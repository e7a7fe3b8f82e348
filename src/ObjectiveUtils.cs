/*
 * Maps objective types and object names to HUD icon and text keys, lists which affect types apply
 * to each objective type, and loads a room's objective metadata from a JSON asset. Both static
 * arrays are indexed by the integer value of ObjectiveTypes, so their order must follow the enum.
 * NONE has no entry in either array and is handled before any indexing.
 */
using System.Collections.Generic;

public class ObjectiveUtils
{
	private const string k_room = "room";

	public struct ObjectiveUIDefinition
	{
		public string m_iconSprite;
		public string m_textID;

		public ObjectiveUIDefinition(string in_iconSprite, string in_textID)
		{
			this.m_iconSprite = in_iconSprite;
			this.m_textID = in_textID;
		}
	}

	/// <summary>
	/// NONE is 5, one past the last array entry, so it must stay last.
	/// </summary>
	public enum ObjectiveTypes
	{
		DESTROY,
		COLLECT,
		DELIVERY,
		GOAL,
		RAMPAGE,
		NONE
	}

	/// <summary>
	/// Deserialised from the objective JSON in LoadObjectiveFromPath, then copied into a
	/// RoomObjectiveData.
	/// </summary>
	public struct RoomObjectiveMetaData
	{
		public ObjectiveUtils.ObjectiveTypes ObjectiveType;

		public int NumberObjectives;

		public string[] TargetDisplayNameKeys;
	}

	/// <summary>
	/// The arrays are indexed 0 DESTROY, 1 COLLECT, 2 DELIVERY, 3 GOAL and 4 RAMPAGE. Each
	/// dictionary is keyed by the object name that GetObjectiveUIDefinition looks up.
	/// </summary>
	public static readonly Dictionary<string, ObjectiveUtils.ObjectiveUIDefinition>[] k_objectiveIconSprites = new Dictionary<string, ObjectiveUtils.ObjectiveUIDefinition>[]
	{
		new Dictionary<string, ObjectiveUtils.ObjectiveUIDefinition>
		{
			{
				"Pig",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectivePiggyDestroy", "OBJECTIVE_PIGS")
			},
			{
				"Ice",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveDestroy1Hit", "OBJECTIVE_DESTROY")
			},
			{
				"Wood",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveDestroy2Hit", "OBJECTIVE_DESTROY")
			},
			{
				"Stone",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveDestroy3Hit", "OBJECTIVE_DESTROY")
			},
			{
				"Totem",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveEgg", "OBJECTIVE_DESTROY")
			},
			{
				"Shielded",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveShield", "OBJECTIVE_PIGS")
			},
			{
				"Roamer",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveRoamer", "OBJECTIVE_PIGS")
			},
			{
				"Patroller",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveRoamer", "OBJECTIVE_PIGS")
			},
			{
				"Spookable",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveRoamer", "OBJECTIVE_PIGS")
			},
			{
				"PopUp",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectivePopUp", "OBJECTIVE_PIGS")
			}
		},
		new Dictionary<string, ObjectiveUtils.ObjectiveUIDefinition>
		{
			{
				"Candy",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveGoldenSeed", "OBJECTIVE_COLLECT")
			},
			{
				"PiggyCandy",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectivePiggyCollect", "OBJECTIVE_COLLECT")
			}
		},
		new Dictionary<string, ObjectiveUtils.ObjectiveUIDefinition>
		{
			{
				"Chicks",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveDeliverChicks", "OBJECTIVE_RESCUE")
			},
			{
				"PiggyDeliver",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectivePiggyDeliverChicks", "OBJECTIVE_RESCUE")
			}
		},
		new Dictionary<string, ObjectiveUtils.ObjectiveUIDefinition>
		{
			{
				"Goals",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveTrickShot", "OBJECTIVE_TRICKSHOT")
			},
			{
				"PigShot",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectivePiggyTrickShot", "OBJECTIVE_TRICKSHOT")
			}
		},
		new Dictionary<string, ObjectiveUtils.ObjectiveUIDefinition>
		{
			{
				"TNT",
				new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveSmash", "OBJECTIVE_RAMPAGE")
			}
		}
	};

	/// <summary>
	/// Parallel to k_objectiveIconSprites. For example, GOAL (3) accepts NORMAL and ALL, while
	/// DELIVERY (2) accepts only DELIVERY.
	/// </summary>
	public static List<ObjectiveProgressNotifier.ObjectiveAffectType>[] k_applicableTypes = new List<ObjectiveProgressNotifier.ObjectiveAffectType>[]
	{
		new List<ObjectiveProgressNotifier.ObjectiveAffectType>
		{
			ObjectiveProgressNotifier.ObjectiveAffectType.NORMAL,
			ObjectiveProgressNotifier.ObjectiveAffectType.ALL
		},
		new List<ObjectiveProgressNotifier.ObjectiveAffectType>
		{
			ObjectiveProgressNotifier.ObjectiveAffectType.NORMAL,
			ObjectiveProgressNotifier.ObjectiveAffectType.ALL
		},
		new List<ObjectiveProgressNotifier.ObjectiveAffectType>
		{
			ObjectiveProgressNotifier.ObjectiveAffectType.DELIVERY
		},
		new List<ObjectiveProgressNotifier.ObjectiveAffectType>
		{
			ObjectiveProgressNotifier.ObjectiveAffectType.NORMAL,
			ObjectiveProgressNotifier.ObjectiveAffectType.ALL
		},
		new List<ObjectiveProgressNotifier.ObjectiveAffectType>
		{
			ObjectiveProgressNotifier.ObjectiveAffectType.RAMPAGE
		}
	};

	/// <summary>
	/// Falls back in three steps: the exact name in the type's dictionary, then the first entry the
	/// dictionary enumerates, then a fixed egg and trick-shot definition. For example, DESTROY with
	/// an unknown name yields whichever entry that dictionary enumerates first, not a fixed
	/// default.
	/// </summary>
	public static ObjectiveUtils.ObjectiveUIDefinition GetObjectiveUIDefinition(ObjectiveUtils.ObjectiveTypes in_type, string in_objectName)
	{
		if (in_type != ObjectiveUtils.ObjectiveTypes.NONE)
		{
			ObjectiveUtils.ObjectiveUIDefinition result;
			if (ObjectiveUtils.k_objectiveIconSprites[(int)in_type].TryGetValue(in_objectName, out result))
			{
				return result;
			}
			// Every dictionary in the table has entries, so this returns on the first iteration,
			// and the final default is reached only for NONE.
			foreach (KeyValuePair<string, ObjectiveUtils.ObjectiveUIDefinition> current in ObjectiveUtils.k_objectiveIconSprites[(int)in_type])
			{
				return current.Value;
			}
		}
		return new ObjectiveUtils.ObjectiveUIDefinition("HUDObjectiveEgg", "OBJECTIVE_TRICKSHOT");
	}

	public static string GetObjectiveUISprite(ObjectiveUtils.ObjectiveTypes in_type, string in_objectName)
	{
		return ObjectiveUtils.GetObjectiveUIDefinition(in_type, in_objectName).m_iconSprite;
	}

	public static string GetObjectiveUIText(ObjectiveUtils.ObjectiveTypes in_type, string in_objectName)
	{
		return ObjectiveUtils.GetObjectiveUIDefinition(in_type, in_objectName).m_textID;
	}

	/// <summary>
	/// Builds the room file name by appending "_Room" and the index. For example, level "L1" with
	/// room 2 becomes "L1_Room2", which LoadObjectiveForNamedRoom extends to "L1_Room2_Obj".
	/// </summary>
	public static Maybe<RoomObjectiveData> LoadObjectiveForRoom(string in_levelName, int in_roomIndex)
	{
		string in_fileName = string.Format("{0}{1}{2}", new object[]
		{
			in_levelName,
			"_Room",
			in_roomIndex
		});
		return ObjectiveUtils.LoadObjectiveForNamedRoom(in_fileName);
	}

	public static Maybe<RoomObjectiveData> LoadObjectiveForNamedRoom(string in_roomName)
	{
		string in_fileName = string.Format("{0}{1}", in_roomName, "_Obj");
		return ObjectiveUtils.LoadObjectiveFromPath(in_fileName);
	}

	/// <summary>
	/// Prefixes the name with Metadata/Objectives/ and parses it from an asset bundle as
	/// RoomObjectiveMetaData. Its three fields are copied into a new RoomObjectiveData, which is
	/// returned as Some.
	/// </summary>
	private static Maybe<RoomObjectiveData> LoadObjectiveFromPath(string in_fileName)
	{
		string name = string.Format("{0}{1}", "Metadata/Objectives/", in_fileName);
		Maybe<ObjectiveUtils.RoomObjectiveMetaData> maybe = JsonUtils.ParseJsonFileFromAssetBundle<ObjectiveUtils.RoomObjectiveMetaData>(name, JsonUtils.LoadType.DOWNLOAD);
		ObjectiveUtils.RoomObjectiveMetaData value = maybe.GetValue();
		return Maybe<RoomObjectiveData>.Some(new RoomObjectiveData(value.ObjectiveType, value.NumberObjectives, value.TargetDisplayNameKeys));
	}
}
