/*
 * An explosion that freezes what it hits. Start caches the camera controller, the iced-object
 * score data and the room's pools manager, and loads a static ice material once for all instances.
 * The visual explosion plays a sound, a sprite sequence sized to the blast diameter, a growing
 * ground decal and a camera shake. For each object in the blast, health affectors are swapped for
 * collision-based ones. Then each ice responder that reports a freeze adds score and turns the
 * listed materials on its object to ice.
 */
using UnityEngine;


public class IceExplodable : Explodable
{
    private const string k_explosionSpritePoolName = "IceExplosion2DPool";
    private const string k_explosionDecalPoolName = "IceExplosionDecalPool";
    private const string k_iceMaterialName = "PowerUps/IceMaterial";
    private const string k_icedScoreFile = "IcewandScores";
    private                 Maybe<RoomPoolsManager>     m_poolsManager          = Maybe<RoomPoolsManager>.None();

    private                 CameraController            m_cameraController;
    private                 LevelScoreSystem.GeneralScoreData           m_icedAnObjectScore;

    private static Material                     s_iceMaterial;
    /// <summary>
    /// The names carry the " (Instance)" suffix because Unity gives that name to the per-renderer
    /// copies made by Renderer.materials. IsValidMaterial compares names exactly.
    /// </summary>
    private static readonly string[] k_materialsToIce = new string[]{"Shared (Instance)", "Shooter (Instance)", "GenericPig_Diffuse (Instance)", "FootballPig_Diffuse (Instance)", 
                                                                "Foreman_Diffuse (Instance)", "VikingCostume (Instance)", "ChefPiggy_Diffuse (Instance)", "Cowboy_Costume (Instance)", 
                                                                "Pirate_Diffuse (Instance)", "Cheerleader (Instance)", "Gentleman_Diffuse (Instance)", "Summer_Pig_Diffuse (Instance)", 
                                                                "NPCCharacters (Instance)", "shieldedpig (Instance)", "pop_up_texture (Instance)", "shouter_texture (Instance)"};
        

    protected sealed override void OnExplodableStart()
    {
        m_cameraController = Camera.main.GetComponent<CameraController>();
        m_icedAnObjectScore = SceneSingleton<LevelScoreSystem>.GetInstance().GetGeneralScoreData(k_icedScoreFile);

        // Only the first instance to start loads the material; later ones reuse it.
        if(s_iceMaterial == null)
        {
            s_iceMaterial = AssetBundleLoaderSystem.LoadResource<Material>(k_iceMaterialName, ".mat");
        }

        InitialisePoolsManagerReference();
    }

    private void InitialisePoolsManagerReference()
    {
        m_poolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetOccupyingRoomSystem<RoomPoolsManager>(gameObject);
    }


    protected override void PerformVisualExplosion(Vector3 in_epicentre)
    {
        AppSingleton<AudioSystem>.GetInstance().Play(m_explosionSfxId, 0f, 0);
                
   
        // If the lookup at start found no manager, it is tried again here before the pools are
        // used.
        if(!m_poolsManager.HasValue())
        {   
            Debug.Assert(m_poolsManager.HasValue(), "m_poolsManager doesn't have value after ");
            InitialisePoolsManagerReference();
        }   
        
        //Sprite sequence
        {
            RoomPoolsManager poolsMgr = m_poolsManager.GetValue();
            Maybe<PoolsManagerPool> sequencePoolOpt = poolsMgr.TryGetPool(k_explosionSpritePoolName);
            UnityEngine.Assertions.Assert.IsTrue(sequencePoolOpt.HasValue());

            PoolsManagerPool sequencePool = sequencePoolOpt.GetValue();
            // The scale is the blast diameter: a radius of 3 gives a 6 x 6 x 6 sprite object.
            sequencePool.GetPooledObject(sequencePool.name, in_epicentre, Vector3.zero, Vector3.one * m_explosionRadius * 2f);
        }
        
        //Projector Decal
        {
            RoomPoolsManager poolsMgr = m_poolsManager.GetValue();
            Maybe<PoolsManagerPool> decalPoolOpt = poolsMgr.TryGetPool(k_explosionDecalPoolName);
            UnityEngine.Assertions.Assert.IsTrue(decalPoolOpt.HasValue());

            PoolsManagerPool decalPool = decalPoolOpt.GetValue();
            Maybe<PooledGameObject> decalOpt = decalPool.GetPooledObject(decalPool.name, in_epicentre, Vector3.zero, Vector3.one); 
        
            if (decalOpt.HasValue())
            {
                ProjectorAnimator decalAnimator = decalOpt.GetValue().GetComponentInChildren<ProjectorAnimator>();
                // A decal without a ProjectorAnimator is left at its pooled scale.
                if (decalAnimator)
                {
                    decalAnimator.StartScalingAnimation(0f, m_explosionRadius, 0.05f, 0.2f, 10f, 3f);
                }
            }
        }
        
        m_cameraController.ShakeExplosion(1f);
    }

    protected override void ApplyExplosionToObject(GameObject in_objectInBlast, Vector3 in_epicentre, float in_delay)
    {
        IIceExplosionResponder[] responders = in_objectInBlast.GetComponentsInChildren<IIceExplosionResponder>();
        // Affectors are swapped only when the object has at least one ice responder.
        if (responders.Length > 0)
        {
            bool kinematicObj = false;
            RageOnlyHealthAffector rageOnlyhealthAffector = in_objectInBlast.GetComponent<RageOnlyHealthAffector>();
            if (rageOnlyhealthAffector != null)
            {
                Destroy(rageOnlyhealthAffector);
                in_objectInBlast.AddComponent<CollisionHealthAffector>();
                // Records that a CollisionHealthAffector was already added, so the branch below
                // does not add a second one.
                kinematicObj = true;
            }

            ExplosionHealthAffector explosionHealthAffector = in_objectInBlast.GetComponent<ExplosionHealthAffector>();
            if (explosionHealthAffector != null)
            {
                // Destroy takes effect at the end of the frame, so the old and new affectors both
                // exist until then.
                Destroy(explosionHealthAffector);

                if (!kinematicObj)
                {
                    in_objectInBlast.AddComponent<CollisionHealthAffector>();
                }
            }
        }

        for (int i = 0; i < responders.Length; ++i)
        {
            if (responders[i] != null)
            {
                bool exploded = responders[i].OnIceExplosionResponse();

                if (exploded == true)
                {
                    // Score is added for each responder that reports a freeze, so an object with
                    // two such responders scores twice. The score is placed at this explosion's
                    // position, not at the frozen object's.
                    SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(m_icedAnObjectScore.General, transform.position);

                    MonoBehaviour monobehaviout = responders[i] as MonoBehaviour;
                    // Passing true includes renderers on inactive children.
                    Renderer[] renderers = monobehaviout.gameObject.GetComponentsInChildren<Renderer>(true);
                    for (int rIndex = 0; rIndex < renderers.Length; ++rIndex)
                    {
                        // Renderer.materials returns a copy of the array, so the swapped entries
                        // take effect only when it is assigned back below.
                        Material[] materials = renderers[rIndex].materials;
                        for (int matIndex = 0; matIndex < materials.Length; ++matIndex)
                        {
                            if (IsValidMaterial(materials[matIndex]) == true)
                            {
                                materials[matIndex] = s_iceMaterial;
                            }
                        }
                        renderers[rIndex].materials = materials;
                    }
                }
            }  
        }
    }

    private bool IsValidMaterial(Material in_Material)
    {
        // Exact, case-sensitive match against each listed name.
        for(int i = 0; i < k_materialsToIce.Length; ++i)
        {
            if(k_materialsToIce[i] == in_Material.name)
                return true;
        }
        return false;
    }



}
