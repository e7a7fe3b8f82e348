/*
 * Dresses a pig model at room awake according to its costume type and size. A RANDOM type is
 * replaced by a pick from that size's costume list, and a type the list lacks falls back to NAKED.
 * For a valid type, JSON metadata maps attachment point names to prefab names. Each named prefab
 * is instantiated into a slot of an array that parallels k_attachmentPointNames. The skin slot
 * replaces the default pig mesh first, so the other pieces find their attachment points in the new
 * hierarchy.
 */
using UnityEngine;

public class PigCostume : RoomBehaviour {

    private class Metadata {
        /// <summary>
        /// Keys are attachment point names such as Head_AttachmentPoint, and values are prefab
        /// names under PigCostumes/.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> costume;
    }

    // order must exactly coincide with k_attachmentPointNames
    private enum AttachmentPoint {
        HEAD,
        FACE,
        PELVIS,
        CHEST,
        LEFT_HAND,
        RIGHT_HAND,
        LEFT_SHOULDER,
        RIGHT_SHOULDER,
        SKIN,
    };

    /// <summary>
    /// Index i names the point for AttachmentPoint value i. Skin must stay last, because the loop
    /// in AttachCostume stops one short of it.
    /// </summary>
    private static readonly string[] k_attachmentPointNames = new string[] {
        "Head_AttachmentPoint",
        "Head_Facial_AttachmentPoint",
        "Pelvis_AttachmentPoint",
        "Chest_AttachmentPoint",
        "L_Hand_AttachmentPoint",
        "R_Hand_AttachmentPoint",
        "L_Shoulder_AttachmentPoint",
        "R_Shoulder_AttachmentPoint",
        "Skin"
    };

    private const string k_costumeDataFileBasePath = "Metadata/PigCostumes/";
    private const string k_prefabFileBasePath = "PigCostumes/";

    private const string k_pigMeshName = "Bird_Mesh";

    public enum PigSize {
        SMALL,
        MEDIUM,
        LARGE,
        TOTAL
    };

    public enum CostumeType {
        NAKED,
        SMALL_CHEERLEADER,
        MEDIUM_COWBOY,
        LARGE_VIKING,
        RANDOM,
        SMALL_SUMMER,
        MEDIUM_CHEF,
        MEDIUM_PIRATE,
        LARGE_FOOTBALLER,
        LARGE_FOREMAN,
        SMALL_GENTLEMAN,
        TOTAL
    };
    
    [Tooltip("Which costume to show")]
    public CostumeType m_costumeType = CostumeType.RANDOM;

    [Tooltip("What size is your pig?")]
    public PigSize m_pigSize = PigSize.SMALL;

    /// <summary>
    /// Only SMALL, MEDIUM and LARGE have entries. Each list feeds the random pick and also decides
    /// which costumes a pig of that size accepts.
    /// </summary>
    private System.Collections.Generic.Dictionary<PigSize, System.Collections.Generic.List<CostumeType>> k_costumeToPigSizeMap
        = new System.Collections.Generic.Dictionary<PigSize, System.Collections.Generic.List<CostumeType>>
    {
        { PigSize.SMALL,  new System.Collections.Generic.List<CostumeType>() { CostumeType.SMALL_CHEERLEADER, CostumeType.SMALL_SUMMER, CostumeType.SMALL_GENTLEMAN } },
        { PigSize.MEDIUM, new System.Collections.Generic.List<CostumeType>() { CostumeType.MEDIUM_CHEF, CostumeType.MEDIUM_COWBOY, CostumeType.MEDIUM_PIRATE } },
        { PigSize.LARGE,  new System.Collections.Generic.List<CostumeType>() { CostumeType.LARGE_FOOTBALLER, CostumeType.LARGE_VIKING, CostumeType.LARGE_FOREMAN } },
    };

    System.Collections.Generic.Dictionary<string, string> LoadCostumeDataFromJson(CostumeType in_costumeType) {
        // The address is the base path plus the enum name, for example
        // Metadata/PigCostumes/MEDIUM_CHEF.
        Maybe<Metadata> data = JsonUtils.ParseJsonFileFromAssetBundle<Metadata>(GetJsonAddressForCostumeType(in_costumeType), JsonUtils.LoadType.DOWNLOAD);
        if(data.HasValue()) {
            return data.GetValue().costume;
        }

        LogUtils.WarningLog(GetType() + "::LoadCostumeDataFromJson() failed to load meta data for " + in_costumeType + " at " + GetJsonAddressForCostumeType(in_costumeType));
        // An empty map leaves every attachment slot null, so the pig keeps its default look.
        return new System.Collections.Generic.Dictionary<string, string>();
    }

    string GetJsonAddressForCostumeType(CostumeType in_costumeType) {
        return string.Format("{0}{1}", k_costumeDataFileBasePath, in_costumeType);
    }

    string GetPrefabAddress(string in_prefabName) {
        return string.Format("{0}{1}", k_prefabFileBasePath, in_prefabName);
    }

    GameObject LoadPrefab(string in_prefabName) {
        GameObject prefab = AssetBundleLoaderSystem.LoadResource<GameObject>(GetPrefabAddress(in_prefabName), ".prefab");

        return prefab;
    }

    void SetCostumePieceFromData(string in_prefabName, ref GameObject in_costumePiece) {
        // An empty prefab name leaves the slot null, and the attach steps skip null slots.
        if (!string.IsNullOrEmpty(in_prefabName)) {
            in_costumePiece = Instantiate(LoadPrefab(in_prefabName));
        }
    }

    GameObject[] LoadCostumeFromCostumeData(System.Collections.Generic.Dictionary<string, string> in_costumeData) {
        GameObject[] attachments = new GameObject[k_attachmentPointNames.Length];
        
        for (int i = 0; i < k_attachmentPointNames.Length; ++i) {
            string prefabName = string.Empty;
            // Points that are absent from the data also stay null.
            if (in_costumeData.TryGetValue(k_attachmentPointNames[i], out prefabName)) {
                SetCostumePieceFromData(prefabName, ref attachments[i]);
            }
        }

        return attachments;
    }

    void AttachCostumePiece(GameObject in_attachment, AttachmentPoint in_placement) {
        if (in_attachment == null) {
            return;
        }

        Transform trans = in_attachment.transform;
        GameObject parent = GameObjectUtils.FindChildByName(gameObject, k_attachmentPointNames[(int)in_placement]).GetValueOrDefault(null);

        // The attachment point's scale is forced to one before parenting. The piece's local
        // transform is then reset so it sits exactly on the point.
        parent.transform.localScale = Vector3.one;
        trans.SetParent(parent.transform);
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }

    void ReplacePigSkin(GameObject in_newSkin) {
        if (in_newSkin == null) {
            return;
        }

        GameObject oldSkin = GameObjectUtils.FindChildByName(gameObject, k_pigMeshName).GetValueOrDefault(null);
        // The mesh's parent is removed. DestroyImmediate takes it out of the hierarchy at once, so
        // later name lookups cannot land on the old skin's points.
        DestroyImmediate(oldSkin.transform.parent.gameObject);

        in_newSkin.transform.SetParent(transform);
        in_newSkin.transform.localPosition = Vector3.zero;
        in_newSkin.transform.localRotation = Quaternion.identity;
        in_newSkin.transform.localScale = Vector3.one;
    }

    void AttachCostume(GameObject[] in_costume) {
        // Swap out the default pig with a skin containing an attachment point instead of a root bone.
        ReplacePigSkin(in_costume[(int)AttachmentPoint.SKIN]);

        // Length - 1 leaves out SKIN, the last index, which was already handled above.
        for (int i = 0; i < k_attachmentPointNames.Length - 1; ++i) {
            AttachCostumePiece(in_costume[i], (AttachmentPoint)i);
        }
    }

    CostumeType ChooseRandomCostume() {
        // Random.Range with integers excludes the upper bound, so a three-entry list yields index
        // 0, 1 or 2.
        return k_costumeToPigSizeMap[m_pigSize][Random.Range(0, k_costumeToPigSizeMap[m_pigSize].Count)];
    }

    void LoadAndAttachCostume(CostumeType in_costumeType) {
        AttachCostume(LoadCostumeFromCostumeData(LoadCostumeDataFromJson(in_costumeType)));
    }

    protected sealed override void OnRoomAwake() {
        // After this method, m_costumeType holds the resolved costume, or NAKED when nothing is
        // attached.
        if (m_costumeType == CostumeType.RANDOM) {
            m_costumeType = ChooseRandomCostume();
        }

        if (m_costumeType == CostumeType.NAKED) {
            return;
        }

        // A costume of another size is rejected. For example, LARGE_VIKING on a MEDIUM pig leaves
        // the pig naked.
        if (!k_costumeToPigSizeMap[m_pigSize].Contains(m_costumeType)) {
            m_costumeType = CostumeType.NAKED;
            return;
        }

        LoadAndAttachCostume(m_costumeType);
    }
}
