/*
 * Predicts the path a moving object will take by stepping a simple motion model forward in small
 * time steps and writing each state as a node into an AimLine. Runs of steps are then checked with
 * sphere casts to find rebounds, trigger entries and trigger exits that reshape the path.
 * GenerateAimLine drives everything. An inner loop advances with CalculateNextPosition until the
 * straight run ends. TestForRebounderCollisionOrTriggerEntry and TestForTriggerExit then cast over
 * that run, and any change rolls the line back, inserts the post-contact step and commits the
 * collected events and invalidators. GenerationData carries the per-run state shared by these
 * methods: active collisions, active triggers with their invalidators, and a two-tier interaction
 * history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// AimLineGenerator manages aimline calculations and physics stepping.

public class AimLineGenerator {

	/// <summary>
	/// Input for one generation run, usually filled by CreateGenerationParametersForObject from a
	/// GameObject. m_extent must be set before GenerateAimLine runs, because its main loop reads
	/// the limits directly.
	/// </summary>
	public class GenerationParameters {
		public int m_objectLayer = LayerUtils.LayerToMask(LayerConstant.CHARACTER);
		/// <summary>
		/// A negative value means there is no observation layer; GenerateAimLine then sets the
		/// observation mask to 0, which disables the observed-collision branch of the entry test.
		/// </summary>
		public int m_observationLayer = -1;

		public GameObject m_object = null;
		public Vector3 m_objectPosition = Vector3.zero;
		/// <summary>
		/// Used both as the sphere-cast radius and as the height of the sphere centre above the
		/// flat ground at y = 0 when the object is grounded.
		/// </summary>
		public float m_objectRadius = 0.0f;

		public Vector3 m_startVelocity = Vector3.zero;
		public bool m_startAirborne = false;

		/// <summary>
		/// Grounded speed is clamped to this every step, so with the default 0 every grounded step
		/// gets zero velocity and the line comes to rest almost at once.
		/// </summary>
		public float m_maxSpeed = 0.0f;
		public Braking m_braking = null;

		/// <summary>
		/// Hits on any of these objects are discarded by both the entry cast and the exit cast; the
		/// factory adds the moving object itself.
		/// </summary>
		public List<GameObject> m_ignoreObjects = new List<GameObject>();

		public ExtentParameters m_extent = null;

		/// <summary>
		/// When set, an entry hit on an object that has a component of this type marks the step
		/// with a TARGET terminus, which ends generation.
		/// </summary>
		public System.Type m_targetType = null;
	}

	/// <summary>
	/// Limits on how far a line may run: total distance, total time, bounce count, and extra
	/// distance allowed after the last permitted bounce.
	/// </summary>
	public class ExtentParameters {
		public float m_maxDistance = 0.0f;
		public float m_maxTime = 0.0f;
		public int m_maxBounces = 0;
		/// <summary>
		/// Once the bounce count reaches m_maxBounces, generation continues for only this much
		/// further distance.
		/// </summary>
		public float m_maxBounceLeadOutDistance = 0.0f;

		public ExtentParameters() {
			m_maxDistance = k_defaultMaxDistance;
            m_maxTime = k_defaultMaxTime;
			m_maxBounces = k_defaultMaxBounces;
			m_maxBounceLeadOutDistance = k_defaultMaxBounceLeadOutDistance;
		}

		/// <summary>
		/// Keeps the default lead-out distance, since this constructor takes no value for it.
		/// </summary>
		public ExtentParameters(float in_maxDistance, float in_maxTime, int in_maxBounces) {
			m_maxDistance = in_maxDistance;
			m_maxTime = in_maxTime;
			m_maxBounces = in_maxBounces;
			m_maxBounceLeadOutDistance = k_defaultMaxBounceLeadOutDistance;
		}

		public enum Comparison {
			EQUAL,
			LONGER,
			SHORTER,
			CANT_COMPARE
		}

		/// <summary>
		/// Compares distance, time and bounces one by one, counting how many fields are larger and
		/// how many are smaller than in in_params; the lead-out distance is not compared. Example:
		/// (4, 10, 2) against (4, 12, 1) gives one shorter and one longer field, so CANT_COMPARE.
		/// </summary>
		public Comparison Compare(ExtentParameters in_params) {
			int longCount = 0;
			int shortCount = 0;
			
			if(m_maxDistance > in_params.m_maxDistance) {
				longCount++;
			}
			else if(m_maxDistance < in_params.m_maxDistance) {
				shortCount++;
			}

			if(m_maxTime > in_params.m_maxTime) {
				longCount++;
			}
			else if(m_maxTime < in_params.m_maxTime) {
				shortCount++;
			}

			if(m_maxBounces > in_params.m_maxBounces) {
				longCount++;
			}
			else if(m_maxBounces < in_params.m_maxBounces) {
				shortCount++;
			}

			if(longCount > 0) {
				if(shortCount > 0) {
					return Comparison.CANT_COMPARE;
				}
				return Comparison.LONGER;
			}
			if(shortCount > 0) {
				return Comparison.SHORTER;
			}
			return Comparison.EQUAL;
		}
	}

	// Internal structures.

	private class GenerationData {
		/// <summary>
		/// Run state shared by the step, entry, exit and trigger methods during one GenerateAimLine
		/// call.
		/// </summary>
		public AimLine m_aimLine;
		public GenerationParameters m_params;

		/// <summary>
		/// The two lists are swapped by each entry cast that finds hits. A solid hit at near-zero
		/// distance whose object was already in the previous list counts as continuing contact and
		/// is not reprocessed.
		/// </summary>
		public List<GameObject> m_activeCollisions = new List<GameObject>();
		public List<GameObject> m_activeCollisionsPrev = new List<GameObject>();
		/// <summary>
		/// Maps each trigger the path is currently inside to its history, which may be null. While
		/// this is non-empty, every step calls OnAimLineTimeInside and the outer loop runs exit
		/// casts.
		/// </summary>
		public Dictionary<IAimLineTrigger, InteractionHistory> m_activeTriggers = new Dictionary<IAimLineTrigger, InteractionHistory>();
		/// <summary>
		/// Only invalidators recorded here on entry are handed back for closing when their trigger
		/// is exited.
		/// </summary>
		public List<AimLineInvalidator> m_activeTriggerInvalidators = new List<AimLineInvalidator>();
		/// <summary>
		/// Established history persists for the whole run. Potential history holds per-object
		/// copies handed to handlers during a test, and it is copied over the established entries
		/// only when GenerateAimLine commits a change.
		/// </summary>
		public Dictionary<GameObject, InteractionHistory> m_establishedHistory = new Dictionary<GameObject, InteractionHistory>();
		public Dictionary<GameObject, InteractionHistory> m_potentialHistory = new Dictionary<GameObject, InteractionHistory>();

		public bool m_maxBouncesLeadOut = false;

		/// <summary>
		/// The embedded-collision surface recovery in the entry test only runs while this is still
		/// 0, that is, during the first outer iteration.
		/// </summary>
		public int m_outerLoopCount = 0;
	}

	/// <summary>
	/// One sampled state of the moving object. m_step holds the time and distance from the previous
	/// state, and m_terminus marks why generation should stop there.
	/// </summary>
	public class GenerationStep {
		public GenerationStep() {}

		/// <summary>
		/// Duplicates the StepSizeUnion so that later limit calls on the copy do not change the
		/// source; m_terminusObject is a shared reference.
		/// </summary>
		public GenerationStep(GenerationStep in_from) {
			this.m_position = in_from.m_position;
			this.m_velocity = in_from.m_velocity;
			this.m_step = new StepSizeUnion(in_from.m_step);
			this.m_airborne = in_from.m_airborne;
			this.m_rebound = in_from.m_rebound;
			this.m_terminus = in_from.m_terminus;
			this.m_terminusObject = in_from.m_terminusObject;

			this.m_nodeLink = in_from.m_nodeLink;
		}
		
		/// <summary>
		/// Restores every field to its default, so a reused buffer carries nothing over from its
		/// previous use.
		/// </summary>
		public void Reset() {
			this.m_position = Vector3.zero;
			this.m_velocity = Vector3.zero;
			this.m_step = new StepSizeUnion();
			this.m_airborne = false;
			this.m_rebound = false;
			this.m_terminus = AimLine.TerminusType.UNTERMINATED;
			this.m_terminusObject = null;

			this.m_nodeLink = -1;
		}

		/// <summary>
		/// Same copy as the copy constructor but into an existing instance, which lets
		/// GenerateAimLine keep reusing its few step objects.
		/// </summary>
		public void InitFrom(GenerationStep in_from) {
			this.m_position = in_from.m_position;
			this.m_velocity = in_from.m_velocity;
			this.m_step = new StepSizeUnion(in_from.m_step);
			this.m_airborne = in_from.m_airborne;
			this.m_rebound = in_from.m_rebound;
			this.m_terminus = in_from.m_terminus;
			this.m_terminusObject = in_from.m_terminusObject;

			this.m_nodeLink = in_from.m_nodeLink;
		}

		public Vector3 m_position = Vector3.zero;
		public Vector3 m_velocity = Vector3.zero;

		public StepSizeUnion m_step = new StepSizeUnion();

		public bool m_airborne = false;
		public bool m_rebound = false;
		public AimLine.TerminusType m_terminus = AimLine.TerminusType.UNTERMINATED;
		public UnityEngine.Object m_terminusObject = null;

		public int m_nodeLink = -1;
	}

	/// <summary>
	/// Keeps a segment's time and distance consistent: each setter stores one value and derives the
	/// other from the given speed.
	/// </summary>
	public class StepSizeUnion {
		public StepSizeUnion() {}

		public StepSizeUnion(StepSizeUnion in_from) {
			this.m_time = in_from.m_time;
			this.m_distance = in_from.m_distance;
		}

		/// <summary>
		/// Example: a time of 0.02 at speed 5 gives a distance of 0.1; a time of zero gives a
		/// distance of zero whatever the speed.
		/// </summary>
		public void SetTimeWithSpeed(float in_time, float in_speed) {
			this.m_time = in_time;
			this.m_distance = in_time != 0.0f ? in_speed * in_time : 0.0f;
		}

		/// <summary>
		/// Example: a distance of 0.1 at speed 5 gives a time of 0.02; a speed of zero yields a
		/// time of zero instead of dividing by zero.
		/// </summary>
		public void SetDistanceWithSpeed(float in_distance, float in_speed) {
			this.m_distance = in_distance;
			this.m_time = in_speed != 0.0f ? this.m_distance / in_speed : 0.0f;
		}

		/// <summary>
		/// Scales the distance by the same ratio as the time, so the implied speed stays the same.
		/// Example: time 0.04 and distance 0.2 limited to 0.02 give distance 0.1. Returns true only
		/// when clamping happened.
		/// </summary>
		public bool LimitTime(float in_limit) {
			if(m_time > in_limit) {
				m_distance *= m_time != 0.0f ? in_limit / m_time : 0.0f;
				m_time = in_limit;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Mirror of LimitTime: distance 0.2 and time 0.04 limited to a distance of 0.1 give time
		/// 0.02.
		/// </summary>
		public bool LimitDistance(float in_limit) {
			if(m_distance > in_limit) {
				m_time *= m_distance != 0.0f ? in_limit / m_distance : 0.0f;
				m_distance = in_limit;
				return true;
			}
			return false;
		}

		public float m_time = 0.0f;
		public float m_distance = 0.0f;
	}

	/// <summary>
	/// Surface description at a point: normal, downhill slope direction, right vector, and the dot
	/// of the normal with up. The defaults describe flat ground.
	/// </summary>
	public class GroundPointProperties {
		public GroundPointProperties() {
		}	

		/// <summary>
		/// A null source leaves the flat-ground defaults in place.
		/// </summary>
		public GroundPointProperties(GroundPointProperties in_from) {
			if(in_from != null) {
				this.m_position = in_from.m_position;
				this.m_normal = in_from.m_normal;
				this.m_slope = in_from.m_slope;
				this.m_right = in_from.m_right;
				this.m_dot = in_from.m_dot;
			}
		}

		public Vector3 m_position = Vector3.zero;
		public Vector3 m_normal = Vector3.up;
		public Vector3 m_slope = Vector3.forward;
		public Vector3 m_right = Vector3.right;
		public float m_dot = 1.0f;
	}

	/// <summary>
	/// Per-object record that interaction handlers receive and may change. The copy constructor
	/// makes a new Hashtable but copies values by assignment, so reference-type values stay shared
	/// with the source.
	/// </summary>
	public class InteractionHistory {
		public InteractionHistory() {

		}

		public InteractionHistory(InteractionHistory in_from) {
			this.m_removed = in_from.m_removed;
			this.m_interactionCount = in_from.m_interactionCount;
			if(in_from.m_data != null) {
				m_data = new Hashtable();
				foreach(DictionaryEntry kvp in in_from.m_data) {
					m_data[kvp.Key] = kvp.Value;
				}
			}
		}

		public bool m_removed = false;
		public int m_interactionCount = 0;
		public Hashtable m_data = null;
	}

	/// <summary>
	/// Defaults used by the parameterless ExtentParameters constructor.
	/// </summary>
	public const float k_defaultMaxDistance = 4.0f;
    public const int k_defaultMaxBounces = 1;
    public const float k_defaultMaxTime = 10.0f;
	public const float k_defaultMaxBounceLeadOutDistance = 1.5f;

    /// <summary>
    /// The inner loop stops once its run of steps adds up to this distance, forcing a collision
    /// test at least this often.
    /// </summary>
    private const float k_sameLineDistanceThreshold = 5.0f;
	private const float k_groundNormalDotChangeThreshold = 0.999f;
	/// <summary>
	/// The inner loop also ends a run when the latest step direction's dot with the run's first
	/// direction falls below this value, about 0.8 degrees.
	/// </summary>
	private const float k_sameLineVelocityDotThreshold = 0.9999f;
	/// <summary>
	/// Below this speed a step counts as stopped: the inner loop ends and the line is given a REST
	/// terminus.
	/// </summary>
	private const float k_lineStoppingSpeedThreshold = 0.01f;
	/// <summary>
	/// Caps on outer iterations and on steps per inner run, so generation always finishes.
	/// </summary>
	private const int k_maxOuterLoops = 300;
	private const int k_maxInnerLoops = 200;
	private const float k_groundNormalDotSlopeGravityThreshold = 0.99f;
	private const float k_testBrakingDecelerationRate = 1.0f;
	private const float k_aerialGroundCheckRadiusFactorThreshold = 2.0f;
	/// <summary>
	/// Hits closer than this count as starting in contact; the same value is the tolerance for
	/// treating entry hits as simultaneous.
	/// </summary>
	private const float k_closeCollisionThreshold = 0.0001f;
	/// <summary>
	/// Generation stops with an EXTENT terminus once the aim line holds more nodes than this.
	/// </summary>
	private const int k_maxAimlineNodes = 1000;
	private const float k_defaultGroundRaycastY = 20.0f;
	private const float k_defaultGroundRaycastLength = 40.0f;
	/// <summary>
	/// Step sizing for CalculateNextPosition: a nominal time step of 0.02, shortened so no step
	/// moves more than 0.2, but never below 0.002.
	/// </summary>
	private const float k_maxNodePositionDifference = 0.2f;
	private const float k_maxNodeVelocityDifference = 0.25f;
	private const float k_maxNodeTimeDifference = 0.02f;
    private const float k_minNodeTimeDifference = 0.002f;

	/// <summary>
	/// Builds parameters from the object's components and generates in one call; returns
	/// GenerateAimLine's result.
	/// </summary>
	static public bool GenerateAimLineForObject(GameObject in_object, Vector3 in_velocity, bool in_airborne, ExtentParameters in_extent, AimLine out_aimLine) {
		return GenerateAimLine(CreateGenerationParametersForObject(in_object, in_velocity, in_airborne, in_extent), out_aimLine);
	}

	/// <summary>
	/// A SphereCollider is preferred over a CapsuleCollider for both radius and start position,
	/// which is the collider bounds centre. With neither, the radius stays 0 and the start is the
	/// transform position. The speed cap comes from a SpeedLimiter if present, otherwise from the
	/// start speed.
	/// </summary>
	static public GenerationParameters CreateGenerationParametersForObject(GameObject in_object, Vector3 in_velocity, bool in_airborne, ExtentParameters in_extent) {
		GenerationParameters o_params = new GenerationParameters();

		o_params.m_ignoreObjects.Add(in_object);
		o_params.m_startVelocity = in_velocity;
		o_params.m_startAirborne = in_airborne;

		o_params.m_extent = in_extent;

		o_params.m_object = in_object;
		o_params.m_objectLayer = in_object.layer;

		o_params.m_objectPosition = in_object.transform.position;

		SecondaryLayerObserver observer = in_object.GetComponent<SecondaryLayerObserver>();
		if(observer != null) {
			o_params.m_observationLayer = observer.GetLayerOrDisabled();
		}

		SphereCollider sphere_collider = in_object.GetComponent<SphereCollider>();
		if(sphere_collider != null) {
			o_params.m_objectRadius = sphere_collider.radius;
			o_params.m_objectPosition = sphere_collider.bounds.center;
		} else {
			CapsuleCollider capsule_collider = in_object.GetComponent<CapsuleCollider>();
			if(capsule_collider != null) {
				o_params.m_objectRadius = capsule_collider.radius;
				o_params.m_objectPosition = capsule_collider.bounds.center;
			}
		}

		o_params.m_braking = in_object.GetComponent<Braking>();

		SpeedLimiter speed_limiter = in_object.GetComponent<SpeedLimiter>();
		if(speed_limiter != null) {
			o_params.m_maxSpeed = speed_limiter.GetCurrentMaxSpeed();
		} else {
			o_params.m_maxSpeed = in_velocity.magnitude;
		}

		return o_params;
	}

	// Step functions.
    static public bool GenerateAimLine(GenerationParameters in_params, AimLine out_aimline) {
		// Works in place on out_aimline and always returns true. The method is a two-level loop:
		// the inner loop steps until a run ends, then the outer loop tests that run for contacts,
		// commits or advances, and checks termination.
		GenerationData data = new GenerationData();
		data.m_aimLine = out_aimline;
		data.m_params = in_params;
		// The object mask is the collision mask of the object's layer. The check mask used by the
		// entry cast is the union of the object and observation masks, restricted to the fixed
		// list of layers below.
		data.m_aimLine.SetObjectMask(LayerUtils.GetCollisionLayerMask(LayerUtils.LayerToLayerConstant(in_params.m_objectLayer)));
		data.m_aimLine.SetObservationMask(in_params.m_observationLayer >= 0 ? LayerUtils.GetCollisionLayerMask(LayerUtils.LayerToLayerConstant(in_params.m_observationLayer)) : 0);

		int mask = data.m_aimLine.GetObjectMask() | data.m_aimLine.GetObservationMask();
        data.m_aimLine.SetCheckMask(mask & LayerUtils.LayersListToMask(new LayerConstant[] { LayerConstant.WORLD_GEOMETRY, LayerConstant.ARENA_BOUNDS, LayerConstant.SLOPE, LayerConstant.CHARACTER, LayerConstant.COLLECTABLE_TRIGGER, LayerConstant.CHARACTER_WARPING, LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE, LayerConstant.NPC_WARPABLE, LayerConstant.TERENCE_RAGE, LayerConstant.WORLD_GEOMETRY_NO_GROUND, LayerConstant.CHARACTER_NO_GROUND }));

		data.m_aimLine.Reset();
		data.m_activeTriggers.Clear();
		data.m_activeTriggerInvalidators.Clear();
		data.m_establishedHistory.Clear();
		data.m_activeCollisions.Clear();
		data.m_activeCollisionsPrev.Clear();

		data.m_aimLine.SetRadius(in_params.m_objectRadius);

		List<AimLine.AimLineEvent> events = new List<AimLine.AimLineEvent>();
		List<AimLine.AimLineEvent> pending_events = new List<AimLine.AimLineEvent>();
		List<AimLineInvalidator> addable_invalidators = new List<AimLineInvalidator>();
		List<AimLineInvalidator> pending_invalidators = new List<AimLineInvalidator>();

		// Handle initial triggers.
		GenerationStep initial_step = new GenerationStep();
		initial_step.m_position = data.m_params.m_objectPosition;
		initial_step.m_velocity = data.m_params.m_startVelocity;
		initial_step.m_airborne = data.m_params.m_startAirborne;

		// Must run before the first node and before the loop, so triggers already overlapping the
		// start are active from the first step. Otherwise their per-step effects and their exits
		// would be missed.
		FindInitialTriggers(data, initial_step, addable_invalidators);

		data.m_aimLine.AddNodeForGeneratorStep(initial_step);

		// The start-trigger invalidators are added only after the initial node is in the line.
		for(int ii = 0 ; ii < addable_invalidators.Count ; ++ii) {
			data.m_aimLine.AddInvalidator(addable_invalidators[ii]);
		}
		addable_invalidators.Clear();

		// Set things up to be able to process the first iteration the same as the others.
		int loop_counter = k_maxOuterLoops;
		bool bTerminationDesired = false;
		// The three buffers are rotated by reference in the inner loop; new_step starts as a copy
		// of the initial state.
		GenerationStep new_step = new GenerationStep(initial_step);
		GenerationStep old_step = new GenerationStep();
		GenerationStep temp_step = new GenerationStep();

		Vector3 dir = Vector3.zero;
		Vector3 last_dir = Vector3.zero;
		// Aim line node index where the current untested run begins; rollback after a contact is
		// measured from here.
		int test_from_index = 0;
		int inner_loop_count = 0;

		GenerationStep step = initial_step;
		// Start of the segment that the next entry and exit casts sweep.
		GenerationStep test_from_step = new GenerationStep(new_step);
		GenerationStep test = new GenerationStep();

		bool bInspected = false;
		// Negative means the bounce limit has not been reached yet; otherwise this is the distance
		// at which lead-out ends.
		float max_distance_limit = -1.0f;

		// Main Loop head.
		while (!bTerminationDesired && (loop_counter-- >= 0)) {
			float len = 0.0f;
			bInspected = false;

			// Each condition is checked before taking a step, so a run already at a limit adds no
			// node. The airborne-change check applies only while last_dir is still zero, that is,
			// on the first steps of a run.
			while (!bInspected) {
				if (len >= k_sameLineDistanceThreshold || 
					data.m_aimLine.GetDistanceAtInsertionPoint() >= data.m_params.m_extent.m_maxDistance || 
					data.m_aimLine.GetTimeAtInsertionPoint() >= data.m_params.m_extent.m_maxTime ||
					(max_distance_limit >= 0.0f && data.m_aimLine.GetDistanceAtInsertionPoint() >= max_distance_limit) ||
					(last_dir != Vector3.zero && Vector3.Dot(dir, last_dir) < k_sameLineVelocityDotThreshold) ||
					(last_dir == Vector3.zero && step.m_airborne != new_step.m_airborne) ||
					step.m_velocity.magnitude < k_lineStoppingSpeedThreshold ||
					inner_loop_count >= k_maxInnerLoops) {
					bInspected = true;
					continue;
				}

				// Writes the next state into the old_step buffer, which holds nothing needed any
				// more.
				CalculateNextPosition(data, step, ref old_step);

				// After this rotation, step is the newest state, new_step is the state it came
				// from, and old_step is the oldest buffer, which the next call overwrites.
				temp_step = step;
				step = old_step;
				old_step = new_step;
				new_step = temp_step;

				data.m_aimLine.AddNodeForGeneratorStep(step);
				inner_loop_count++;

				len += step.m_step.m_distance;

				// last_dir takes dir only while it is still zero, so from the second step on it
				// holds the run's first step direction, and later directions are compared against
				// that.
				if (last_dir == Vector3.zero) {
					last_dir = dir;
				}

				dir = (step.m_position - new_step.m_position).normalized;
			}

			// The test step starts as a copy of new_step, the state one step behind the newest.
			// The casts then sweep from test_from_step to it.
			test.InitFrom(new_step);

			// Captured before the entry test because that test can add triggers; exits are only
			// looked for among triggers active before this test.
			bool trigger_enter_prospective = data.m_activeTriggers.Count > 0;
			// May replace test with a post-contact step and fill events and addable_invalidators;
			// exit results go to separate pending lists.
			bool rebounder_collision_or_add_trigger_opportunity = TestForRebounderCollisionOrTriggerEntry(data, test_from_step, ref test, events, addable_invalidators);

			bool trigger_exit_opportunity = false;
			if(trigger_enter_prospective) {
				float prev_time = test.m_step.m_time;
				trigger_exit_opportunity = TestForTriggerExit(data, test_from_step, test, pending_events, pending_invalidators);
				if(trigger_exit_opportunity && rebounder_collision_or_add_trigger_opportunity && (test.m_step.m_time < prev_time)) {
					// There was an earlier collision option and an earlier exit option, so both are being pruned. Make sure the generation knows to check the new "test" step instead of skipping that for a more progressed test.
					events.Clear();
					data.m_potentialHistory.Clear();
				}
			}

			// Do something about bounce, trigger or termination.
			if(rebounder_collision_or_add_trigger_opportunity || trigger_exit_opportunity) {
				// Note, can't trim from the head. Rebounders who rebound the player in their own geometry produce awkward looping lines.
				float chop_distance = (test.m_position - test_from_step.m_position).magnitude;
				int roll_back_index = data.m_aimLine.RollBackToIndexWithDistanceOffset(test_from_index, chop_distance);
				// When a node exists before the rollback point, the test step's distance becomes
				// the straight line from that node and its time is that distance divided by the
				// node's speed.
				if(roll_back_index > 0) {
					// Significant change of direction without base time components disappearing, so linear motion isn't necessarily the right thing. Best we could do right now.
					AimLine.AimLineNode roll_back_node = data.m_aimLine.GetNodeAtIndex(roll_back_index - 1);
					float speed = roll_back_node.m_velocity.magnitude;
					float new_distance_to_old_node = (test.m_position - roll_back_node.m_position).magnitude;
					test.m_step.SetDistanceWithSpeed(new_distance_to_old_node, speed);
				}

				// Modify the aimline.
				data.m_aimLine.AddNodeForGeneratorStep(test);
				foreach(AimLine.AimLineEvent evt in events) {
					data.m_aimLine.AddEvent(evt);
				}
				events.Clear();
				foreach(AimLine.AimLineEvent pending_evt in pending_events) {
					data.m_aimLine.AddEvent(pending_evt);
				}
				pending_events.Clear();
				foreach(AimLineInvalidator add in addable_invalidators) {
					data.m_aimLine.AddInvalidator(add);
				}
				addable_invalidators.Clear();
				foreach(AimLineInvalidator rem in pending_invalidators) {
					data.m_aimLine.FillInvalidatorToInsertionPoint(rem);
				}
				pending_invalidators.Clear();

				// Post history handling.
				foreach(KeyValuePair<GameObject, InteractionHistory> kvp in data.m_potentialHistory) {
					data.m_establishedHistory[kvp.Key] = kvp.Value;
				}

				// Refresh potential history.
				data.m_potentialHistory.Clear();

				// Position the current step to represent the final state of the bounce, so it becomes linear motion until another test, then we go around and do navigation from there.
				step.InitFrom(test);
				new_step.InitFrom(test);
				last_dir = Vector3.zero;
				dir = Vector3.zero;
				test_from_index = data.m_aimLine.GetInsertionPoint() - 1;
				test_from_step.InitFrom(step);
				inner_loop_count = 0;
			}
			else if(bInspected) { // Hit the loop condition for insufficient length change without other collision/trigger/behaviour events, so it means the aimline has reached a meaningful horizon.
				// No contact in this run: new_step catches up to the newest state and the next
				// casts start at test. inner_loop_count starts at 1 because one step already lies
				// beyond test.
				last_dir = Vector3.zero;
				test_from_index = data.m_aimLine.GetInsertionPoint() - 2;
				new_step.InitFrom(step);
				test_from_step.InitFrom(test);
				inner_loop_count = 1;
			}
			else {
				last_dir = Vector3.zero;
				test_from_index = data.m_aimLine.GetInsertionPoint() - 1;
				test_from_step.InitFrom(test);
				inner_loop_count = 0;
			}

			// Set only once. Example: reaching the bounce limit at distance 3.2 with a lead-out of
			// 1.5 stops the line at 4.7.
			if(max_distance_limit < 0.0f && data.m_aimLine.GetNumBouncesAtInsertionPoint() >= data.m_params.m_extent.m_maxBounces) {
				max_distance_limit = data.m_aimLine.GetDistanceAtInsertionPoint() + data.m_params.m_extent.m_maxBounceLeadOutDistance;
			}

			// Skipped when the entry test already set a terminus such as TARGET. Later checks
			// override earlier ones, so a stopped line that is also past its extent ends as REST
			// unless the node cap is exceeded.
			if(step.m_terminus == AimLine.TerminusType.UNTERMINATED) {
				if(data.m_aimLine.GetTimeAtInsertionPoint() >= data.m_params.m_extent.m_maxTime ||
				   data.m_aimLine.GetDistanceAtInsertionPoint() >= data.m_params.m_extent.m_maxDistance ||
				   (max_distance_limit >= 0.0f && data.m_aimLine.GetDistanceAtInsertionPoint() >= max_distance_limit)) {
					step.m_terminus = AimLine.TerminusType.EXTENT;
				}
				if(data.m_aimLine.GetSpeedAtInsertionPoint() < k_lineStoppingSpeedThreshold) {
					step.m_terminus = AimLine.TerminusType.REST;
				}

				if(data.m_aimLine.GetInsertionPoint() > k_maxAimlineNodes) {
					step.m_terminus = AimLine.TerminusType.EXTENT;
				}
			}

			// Copies whatever terminus was chosen into the aim line and ends the outer loop after
			// this iteration.
			if(step.m_terminus != AimLine.TerminusType.UNTERMINATED) {
				data.m_aimLine.SetTerminusType(step.m_terminus);
				data.m_aimLine.SetTerminusObject(step.m_terminusObject);
				bTerminationDesired = true;
			}

			data.m_outerLoopCount++;
		}

		// When the line ran past the distance limit, the final node is rolled back with zero
		// offset.
		if(data.m_aimLine.GetDistanceAtInsertionPoint() >= data.m_params.m_extent.m_maxDistance) {
			data.m_aimLine.RollBackToIndexWithDistanceOffset(data.m_aimLine.GetInsertionPoint() - 1, 0.0f);
		}

		return true;
    }

    /// <summary>
    /// Overwrites and returns out_newStep. Example of the time step: at speed 20 the nominal move
    /// is 0.4, above 0.2, so dt = 0.02 × 0.5 = 0.01. At speed 200 the formula gives 0.001, which is
    /// raised to the 0.002 floor.
    /// </summary>
    static private GenerationStep CalculateNextPosition(GenerationData in_data, GenerationStep in_gs, ref GenerationStep out_newStep) {
		out_newStep.Reset();
        
		float dt = k_maxNodeTimeDifference;
        
		float difference = in_gs.m_velocity.magnitude * dt;
        if (difference > k_maxNodePositionDifference) {
            dt = Mathf.Max(k_maxNodeTimeDifference * (k_maxNodePositionDifference / difference), k_minNodeTimeDifference);
        }

		// Grounded motion treats the ground as the plane y = 0, with the sphere centre held at a
		// height equal to the radius. The object moves in x and z only and never leaves the ground
		// here.
		if(!in_gs.m_airborne) {
			// Don't go airborne from terrain. Follow it.

			// Get the 2D shift to the new position.
			Vector3 originalVelocity = in_gs.m_velocity;

			Vector3 newPosShift = in_gs.m_velocity * dt;

			// This provisional step time, computed from the unbraked speed, is the duration passed
			// to the braking component.
			out_newStep.m_step.SetDistanceWithSpeed(newPosShift.magnitude, in_gs.m_velocity.magnitude);

			// Any braking to account for?
			float speed = originalVelocity.magnitude;
			if(in_data.m_params.m_braking != null) {
				speed = in_data.m_params.m_braking.ApplyBrakeToSpeed(speed, out_newStep.m_step.m_time);
			}

			// Braked speed is clamped between 0 and m_maxSpeed and keeps the old direction. The
			// position still advances with the pre-brake velocity, and the new velocity takes
			// effect on the next step.
			originalVelocity = originalVelocity.normalized * Mathf.Max(Mathf.Min(in_data.m_params.m_maxSpeed, speed), 0.0f);

			// Build the aimline step.
			out_newStep.m_position = new Vector3(in_gs.m_position.x + newPosShift.x, 0.0f + in_data.m_params.m_objectRadius, in_gs.m_position.z + newPosShift.z);
			out_newStep.m_airborne = false;
			out_newStep.m_rebound = false;
			out_newStep.m_velocity = originalVelocity;
			// Recomputes the step from the actual planar move and the braked speed, replacing the
			// provisional value.
			out_newStep.m_step.SetDistanceWithSpeed((out_newStep.m_position - in_gs.m_position).magnitude, originalVelocity.magnitude);
		}
		else {
			// Check whether the new position crosses into the ground.
			bool landing = false;

			// Landing happens when the bottom of the sphere, centre y minus radius, reaches or
			// passes y = 0.
			Vector3 testPosition = in_gs.m_position + in_gs.m_velocity * dt;
			float testHeight = testPosition.y - in_data.m_params.m_objectRadius;
			if (testHeight <= 0.0f) {
				landing = true;
				float testDY = Mathf.Abs(testPosition.y - in_gs.m_position.y);
				// Interpolates to the point where the sphere just touches the ground. Example:
				// from y 1.0 to y 0.3 with radius 0.5 gives testHeight −0.2 and testDY 0.7, so
				// fraction ≈ 0.714 and the new y is 0.5.
				float fraction = testDY != 0.0f ? 1.0f - -testHeight / testDY : 1.0f;
				out_newStep.m_position = Vector3.Lerp(in_gs.m_position, testPosition, fraction);
				out_newStep.m_rebound = false;
				out_newStep.m_airborne = false;
                out_newStep.m_velocity = AimLineUtils.GetEquivalentVectorParallelToSurface(in_gs.m_velocity, Vector3.up, false);
            }

			if(!landing) {
				// Still going forward in the air.
				out_newStep.m_position = testPosition;
				// Gravity changes only the y velocity; the position was advanced with the velocity
				// from before this step's gravity.
				out_newStep.m_velocity = in_gs.m_velocity + new Vector3(0.0f, Physics.gravity.y, 0.0f) * dt;
				out_newStep.m_rebound = false;
				out_newStep.m_airborne = true;
			}

			// Distance comes from the actual move, including a shortened landing move; time comes
			// from the incoming speed.
			out_newStep.m_step.SetDistanceWithSpeed((out_newStep.m_position - in_gs.m_position).magnitude, in_gs.m_velocity.magnitude);
		}

        // Apply behaviours of active triggers to the step.
        if (in_data.m_activeTriggers.Count > 0) {
            ApplyActiveTriggers(in_data, in_gs, out_newStep);
        }

		return out_newStep;
    }

	/// <summary>
	/// Treats the ground as flat at y = 0 whatever is under in_pos, so the normal is up, dot is 1
	/// and the flat-ground defaults for slope and right are used.
	/// </summary>
	static private GroundPointProperties CalculateGroundPointProperties(GenerationData in_data, Vector3 in_pos) {
		GroundPointProperties retVal = new GroundPointProperties();

		retVal.m_position = new Vector3(in_pos.x, 0.0f, in_pos.z);
		retVal.m_normal = Vector3.up;
		retVal.m_dot = Vector3.Dot(Vector3.up, retVal.m_normal);
		Vector3 planarProj = new Vector3(retVal.m_normal.x, 0.0f, retVal.m_normal.z);
		if (planarProj.magnitude > 0.0f) {
			planarProj.Normalize();
			retVal.m_right = Vector3.Cross(retVal.m_normal, planarProj);
			retVal.m_slope = Vector3.Cross(retVal.m_normal, retVal.m_right);
			if (retVal.m_slope.y > 0.0f) {
				retVal.m_slope = -retVal.m_slope;
				retVal.m_right = -retVal.m_right;
			}
		}
		else {
			retVal.m_right = Vector3.right;
			retVal.m_slope = Vector3.forward;
		}

		return retVal;
	}

	/// <summary>
	/// For a tilted normal, right is normal × horizontal part of normal, and slope is normal ×
	/// right, flipped if it points up so slope runs downhill. Example: a normal tilted toward +x
	/// gives a slope pointing +x and down. Both vectors then have length equal to m_dot rather than
	/// 1.
	/// </summary>
	static private GroundPointProperties CreateGroundPropertiesFromRaycastHit(RaycastHit in_hit) {
		GroundPointProperties retVal = new GroundPointProperties();

		retVal.m_position = in_hit.point;
		retVal.m_normal = in_hit.normal;
		retVal.m_dot = Vector3.Dot(Vector3.up, retVal.m_normal);
		Vector3 planarProj = new Vector3(retVal.m_normal.x, 0.0f, retVal.m_normal.z);
		if (planarProj.magnitude > 0.0f) {
			planarProj.Normalize();
			retVal.m_right = Vector3.Cross(retVal.m_normal, planarProj);
			retVal.m_slope = Vector3.Cross(retVal.m_normal, retVal.m_right);
			if (retVal.m_slope.y > 0.0f) {
				retVal.m_slope = -retVal.m_slope;
				retVal.m_right = -retVal.m_right;
			}
		}
		else {
			retVal.m_right = Vector3.right;
			retVal.m_slope = Vector3.forward;
		}

		return retVal;
	}
		
	/// <summary>
	/// Sweeps the sphere from in_prev to out_new and keeps the nearest group of hits. It then
	/// truncates the segment at the contact and lets each hit object's handlers build a
	/// post-contact step. Several resulting steps are merged into out_new. Returns true when any
	/// contact was processed.
	/// </summary>
	static private bool TestForRebounderCollisionOrTriggerEntry(GenerationData in_data, GenerationStep in_prev, ref GenerationStep out_new, List<AimLine.AimLineEvent> out_events, List<AimLineInvalidator> out_invalidators) {
		bool change = false;

		Vector3 diff = out_new.m_position - in_prev.m_position;
		Vector3 dir = diff.normalized;
		Ray ray = new Ray(in_prev.m_position, dir);

		float dist = (out_new.m_position - in_prev.m_position).magnitude;

		RaycastHit[] hitResults = Physics.SphereCastAll(ray, in_data.m_params.m_objectRadius, dist, in_data.m_aimLine.GetCheckMask());

		if (hitResults.Length > 0) {
			// The active collision lists are swapped only when the cast hits something; with no
			// hits at all, contact state is left as it was.
			List<GameObject> tmp = in_data.m_activeCollisionsPrev;
			in_data.m_activeCollisionsPrev = in_data.m_activeCollisions;
			in_data.m_activeCollisions = tmp;
			in_data.m_activeCollisions.Clear();

            bool bObserverExists = in_data.m_aimLine.GetObservationMask() != 0;

			List<RaycastHit> filtered = new List<RaycastHit>();
			for (int ii = 0; ii < hitResults.Length; ++ii) {
				GameObject go = hitResults[ii].collider.gameObject;

				if (in_data.m_params.m_ignoreObjects.Contains(go)) {
					continue;
				}

				// Hits at near-zero distance started in contact: triggers are ignored. Solids
				// already in contact stay active without being reprocessed. A newly embedded solid
				// is only handled in the first outer iteration, after surface recovery, and is
				// dropped if no surface is found or its normal faces along the motion.
				if (hitResults[ii].distance < k_closeCollisionThreshold) {
					if (hitResults[ii].collider.isTrigger) {
						continue;
					}
					else {
						if (in_data.m_activeCollisionsPrev.Contains(go)) {
							in_data.m_activeCollisions.Add(go);
						continue;
						}
						else { 
							if(in_data.m_outerLoopCount == 0) {
								Vector3 testPos = ray.GetPoint(hitResults[ii].distance);
								bool testSuccess = AimLineUtils.FindSurfaceCollisionPointForEmbeddedCollision(ref hitResults[ii], testPos, in_data.m_params.m_objectRadius, dir);
								if(!testSuccess) {
									LogUtils.WarningLog("Couldn't find a surface hit for embedded collision on " + in_data.m_params.m_object.name + "->" + hitResults[ii].collider.gameObject.name);
								}
								if(!testSuccess || Vector3.Dot(dir, hitResults[ii].normal) > 0.0f) {
									continue;
								}
							}
						}
					}
				}

				// Objects whose established history is marked removed no longer interact.
				InteractionHistory history = null;
				in_data.m_establishedHistory.TryGetValue(go, out history);
				if (history == null || !history.m_removed) {
					filtered.Add(hitResults[ii]);
				}
			}

			if (filtered.Count > 0) {
				List<RaycastHit> temp = new List<RaycastHit>();
				// Keeps every hit within the tolerance of the first kept hit, restarting the group
				// when a clearly nearer one appears. Example: distances 0.5, 0.50005, 0.3 end with
				// only the 0.3 hit.
				for(int hi = 0 ; hi < filtered.Count ; ++hi) {
					if(temp.Count == 0) {
						temp.Add(filtered[hi]);
					}
					else {
						if(temp[0].distance >= filtered[hi].distance - k_closeCollisionThreshold) {
							if(temp[0].distance > filtered[hi].distance + k_closeCollisionThreshold) {
								temp.Clear();
							}
							temp.Add(filtered[hi]);
						}
					}
				}

				List<GenerationStep> steps = new List<GenerationStep>();

				// Fraction of the segment before contact. Example: a contact 0.3 along a 1.2-long
				// segment gives 0.25. simultaneousCollisionTime computes the same ratio for the
				// chop call.
				float chopDist = temp[0].distance;
				float chopTime = dist > 0.0f ? chopDist / dist : 0.0f;

				float segmentLength = (out_new.m_position - in_prev.m_position).magnitude;
				float simultaneousCollisionTime = segmentLength == 0.0f ? 0.0f : chopDist / segmentLength;

				AimLineUtils.ChopAimLineStep(in_data.m_aimLine, in_prev, out_new, chopDist, simultaneousCollisionTime, true);
				change = true;

				for (int i = 0; i < temp.Count; ++i) {
					RaycastHit outputHit = temp[i];
					GameObject g = outputHit.collider.gameObject;

                    // Observed branch: the hit object's layer lies outside the object's own
                    // collision mask, so it was reached only through the observation layer. Its
                    // IAimLineObservedCollision components work on one shared post-contact copy.
                    // Objects without them still produce a TRIGGER_ENTER or REBOUND event.
                    if (bObserverExists && (LayerUtils.LayerToMask(LayerUtils.LayerToLayerConstant(outputHit.collider.gameObject.layer)) & in_data.m_aimLine.GetObjectMask()) == 0) {
                        IAimLineObservedCollision[] oCollisions = outputHit.collider.gameObject.transform.GetComponents<IAimLineObservedCollision>();
                        GenerationStep postbounce = null;
                        if(oCollisions.Length > 0) {
                            InteractionHistory history = null;
                            in_data.m_establishedHistory.TryGetValue(g, out history);
                            for(int ii = 0 ; ii < oCollisions.Length ; ++ii) {
                                // History is created only when a handler asks for it. Each object
                                // gets a single potential copy per test, which all of its handlers
                                // share.
                                if(history == null && oCollisions[ii].ObservedCollisionShouldCreateAimLineInteractionHistory()) {
                                    history = new InteractionHistory();
                                    in_data.m_establishedHistory[g] = history;
                                }

                                InteractionHistory pot = null;
                                if (history != null && !in_data.m_potentialHistory.TryGetValue(g, out pot)) {
                                    pot = new InteractionHistory(history);
                                    in_data.m_potentialHistory[g] = pot;
                                }

                                if (postbounce == null) {
                                    postbounce = new GenerationStep(out_new);
                                }
                                change |= oCollisions[ii].OnAimLineObservedCollision(outputHit, in_data.m_params.m_object, pot, postbounce);
                            }
                        }
                        if(postbounce != null) {
                            steps.Add(postbounce);
                            if(change) {
                                out_events.Add(new AimLine.AimLineEvent(0, AimLine.AimLineEvent.AimLineEventType.REBOUND, g, new SimpleCollisionData(outputHit, postbounce.m_position, in_prev.m_velocity, postbounce.m_velocity, in_data.m_params.m_object), true));
                            }
                        }
						else if(outputHit.collider.isTrigger) {
							out_events.Add(new AimLine.AimLineEvent(0, AimLine.AimLineEvent.AimLineEventType.TRIGGER_ENTER, g, new SimpleCollisionData(outputHit, out_new.m_position, in_prev.m_velocity, out_new.m_velocity, in_data.m_params.m_object), true));
						}
                        else {
							out_events.Add(new AimLine.AimLineEvent(0, AimLine.AimLineEvent.AimLineEventType.REBOUND, g, new SimpleCollisionData(outputHit, out_new.m_position, in_prev.m_velocity, out_new.m_velocity, in_data.m_params.m_object), true));
                        }
                    }
                    else {
                        InteractionHistory history = null;
                        in_data.m_establishedHistory.TryGetValue(g, out history);
                        // A matching target component marks the terminus on out_new itself, before
                        // any handler's step copy is made from it.
                        if(in_data.m_params.m_targetType != null) {
                            UnityEngine.Object t = g.GetComponent(in_data.m_params.m_targetType);
                            if (t != null) {
                                out_new.m_terminusObject = t;
                                out_new.m_terminus = AimLine.TerminusType.TARGET;
                            }
                        }

                        IAimLineTrigger[] triggers = outputHit.collider.transform.GetComponents<IAimLineTrigger>();
                        if (triggers.Length > 0) {
                            GenerationStep gs_trigger = null;
                            for (int ii = 0; ii < triggers.Length; ++ii) {
                                // Triggers already active are skipped, so passing through a volume
                                // fires OnAimLineEnter once. All newly entered triggers on the
                                // object share one step copy.
                                if (!in_data.m_activeTriggers.ContainsKey(triggers[ii])) {
                                    if (gs_trigger == null) {
                                        gs_trigger = new GenerationStep(out_new);
                                    }

                                    if (history == null && triggers[ii].TriggerShouldCreateAimLineInteractionHistory()) {
                                        history = new InteractionHistory();
                                        in_data.m_establishedHistory[g] = history;
                                    }

                                    InteractionHistory pot = null;
                                    if (history != null && !in_data.m_potentialHistory.TryGetValue(g, out pot)) {
                                            pot = new InteractionHistory(history);
                                            in_data.m_potentialHistory[g] = pot;
                                    }

                                    triggers[ii].OnAimLineEnter(outputHit, in_data.m_params.m_object, pot, gs_trigger); // MODIFICATIONS for any entry effects that need to result in a different aimline. Stuff like division lines, corners, color changes.

                                    out_events.Add(new AimLine.AimLineEvent(0, AimLine.AimLineEvent.AimLineEventType.TRIGGER_ENTER, g, new SimpleCollisionData(outputHit, gs_trigger.m_position, in_prev.m_velocity, gs_trigger.m_velocity, in_data.m_params.m_object), false));

                                    // Registered with the established history rather than the
                                    // potential copy, so per-step and exit callbacks see the
                                    // persistent record.
                                    in_data.m_activeTriggers[triggers[ii]] = history;
                                    // These invalidators go both to the caller and into the
                                    // trigger list, so TestForTriggerExit can close them when this
                                    // trigger is exited.
                                    AimLineInvalidator[] invalidators = g.GetComponents<AimLineInvalidator>();
                                    for (int ji = 0; ji < invalidators.Length; ++ji) {
                                        out_invalidators.Add(invalidators[ji]);
                                        in_data.m_activeTriggerInvalidators.Add(invalidators[ji]);
                                    }

                                    change = true;
                                }
                            }
                            if (gs_trigger != null) {
                                steps.Add(gs_trigger);
                            }
                        }
                        else {
							// Non-trigger contact: a rebounder component takes priority, and a
							// generic bounce is used for solid colliders without one.
							// IAimLineCollision components then act on the same post-contact step,
							// so their changes stack on the bounce.
							GenerationStep postbounce = null;
                            IAimLineRebounder rb = outputHit.collider.transform.GetComponent<IAimLineRebounder>();
                            if (rb != null) {
                                if (history == null && rb.RebounderShouldCreateAimLineInteractionHistory()) {
                                    history = new InteractionHistory();
                                    in_data.m_establishedHistory[g] = history;
                                }

                                InteractionHistory pot = null;
                                if (history != null && !in_data.m_potentialHistory.TryGetValue(g, out pot)) {
                                    pot = new InteractionHistory(history);
                                    in_data.m_potentialHistory[g] = pot;
                                }

                                if (postbounce == null) {
                                    postbounce = new GenerationStep(out_new);
                                }
                                change |= rb.ModifyAimLineForCollision(outputHit, in_data.m_params.m_object, chopTime, pot, in_data.m_aimLine, in_prev, postbounce, in_data.m_params.m_objectRadius);
                            }
							else if(!outputHit.collider.isTrigger) {
								if (postbounce == null) {
									postbounce = new GenerationStep(out_new);
								}
								change |= AimLineUtils.ModifyAimLineForGenericCollision(outputHit, in_data.m_params.m_object, chopTime, in_data.m_aimLine, in_prev, postbounce, in_data.m_params.m_objectRadius);
							}

							IAimLineCollision[] ii_collisions = outputHit.collider.gameObject.transform.GetComponents<IAimLineCollision>();
							if (ii_collisions.Length > 0) {
								for (int ii = 0; ii < ii_collisions.Length; ++ii) {
									if (history == null && ii_collisions[ii].CollisionShouldCreateAimLineInteractionHistory()) {
										history = new InteractionHistory();
										in_data.m_establishedHistory[g] = history;
									}

									InteractionHistory pot = null;
									if (history != null && !in_data.m_potentialHistory.TryGetValue(g, out pot)) {
										pot = new InteractionHistory(history);
										in_data.m_potentialHistory[g] = pot;
									}

									if (postbounce == null) {
										postbounce = new GenerationStep(out_new);
									}
									change |= ii_collisions[ii].OnAimLineCollision(outputHit, in_data.m_params.m_object, pot, postbounce);
								}
							}

							if(postbounce != null) {
								steps.Add(postbounce);
								if(change) {
									out_events.Add(new AimLine.AimLineEvent(0, AimLine.AimLineEvent.AimLineEventType.REBOUND, g, new SimpleCollisionData(outputHit, postbounce.m_position, in_prev.m_velocity, postbounce.m_velocity, in_data.m_params.m_object), false));
								}
							}

                            // Collision invalidators are passed out but not tracked as trigger
                            // invalidators, so no exit ever closes them.
                            AimLineInvalidator[] invalidators = g.GetComponents<AimLineInvalidator>();
                            for (int ji = 0; ji < invalidators.Length; ++ji) {
                                out_invalidators.Add(invalidators[ji]);
                            }
                        }
                    }

					// Every processed hit is marked in contact, so a near-zero-distance hit on it
					// in the next cast counts as continuing contact.
					in_data.m_activeCollisions.Add(g);
                }

				// One post-contact step replaces out_new directly. Several are combined by
				// MergeSimultaneousCollisions. With none, out_new stays as the chop left it.
				if(steps.Count == 1) {
					out_new = steps[0];
				}
				else if(steps.Count > 1) {
					out_new = AimLineUtils.MergeSimultaneousCollisions(out_new, steps);
				}
			}
			else {
				// Every hit was filtered out, so nothing counts as in contact any more.
				in_data.m_activeCollisions.Clear();
			}
		}

		return change;
	}

	/// <summary>
	/// Casts backwards from out_new to in_prev on the collectable-trigger layer only. Seen from the
	/// far end, the sweep meets the exit side of trigger volumes that the segment crossed. Returns
	/// true when an active trigger's exit was found and the segment was cut there.
	/// </summary>
	static private bool TestForTriggerExit(GenerationData in_data, GenerationStep in_prev, GenerationStep out_new, List<AimLine.AimLineEvent> out_events, List<AimLineInvalidator> out_invalidators) {
		bool change = false;

		Vector3 diff = in_prev.m_position - out_new.m_position;
		Vector3 dir = diff.normalized;
		Ray ray = new Ray(out_new.m_position, dir);

		float len = diff.magnitude;

		int collectableMask = LayerUtils.LayerToMask(LayerConstant.COLLECTABLE_TRIGGER);

		RaycastHit[] hitResults = Physics.SphereCastAll(ray, in_data.m_params.m_objectRadius, len, collectableMask);
		if (hitResults.Length > 0) {
			List<RaycastHit> filtered = new List<RaycastHit>();
			foreach (RaycastHit hit in hitResults) {
				// Zero-distance hits are skipped, as are triggers that are not active; only exits
				// from volumes already entered are considered.
				if (hit.distance > 0.0f) {
					if (in_data.m_params.m_ignoreObjects.Contains(hit.collider.gameObject)) {
						continue;
					}
					IAimLineTrigger trigger = hit.collider.transform.GetComponent<IAimLineTrigger>();
					if (trigger != null && in_data.m_activeTriggers.ContainsKey(trigger)) {
						if (filtered.Count == 0) {
							filtered.Add(hit);
						}
						else if (filtered[0].distance <= hit.distance) {
							if (filtered[0].distance < hit.distance) {
								filtered.Clear();
							}
							filtered.Add(hit);
						}
					}
				}
			}

			foreach (RaycastHit hit in filtered) {
				IAimLineTrigger[] triggers = hit.collider.gameObject.GetComponents<IAimLineTrigger>();
				if (triggers.Length > 0) {
					InteractionHistory history = null;
					in_data.m_establishedHistory.TryGetValue(hit.collider.gameObject, out history);
					for (int ii = 0; ii < triggers.Length; ++ii) {
						// Handlers receive the established history and out_new as it was before
						// the chop below adjusts it.
						triggers[ii].OnAimLineExit(hit, in_data.m_params.m_object, history, out_new);

						in_data.m_activeTriggers.Remove(triggers[ii]);
					}

					AimLineInvalidator[] invalidators = hit.collider.GetComponents<AimLineInvalidator>();
					for (int ii = 0; ii < invalidators.Length; ++ii) {
						// Only invalidators registered on entry are closed, and each is removed so
						// it cannot be closed twice.
						if (in_data.m_activeTriggerInvalidators.Contains(invalidators[ii])) {
							out_invalidators.Add(invalidators[ii]);
							in_data.m_activeTriggerInvalidators.Remove(invalidators[ii]);
						}
					}

					out_events.Add(new AimLine.AimLineEvent(0, AimLine.AimLineEvent.AimLineEventType.TRIGGER_EXIT, hit.collider.gameObject, new SimpleCollisionData(hit, out_new.m_position, in_prev.m_velocity, out_new.m_velocity, in_data.m_params.m_object), false));
				}
			}

			if (filtered.Count > 0) {
				// Truncate the aimline segment.
				float chopDist = diff.magnitude - filtered[0].distance;
				float diffLength = diff.magnitude;
				float simultaneousCollisionTime = diffLength == 0.0f ? 0.0f : chopDist / diffLength;

				AimLineUtils.ChopAimLineStep(in_data.m_aimLine, in_prev, out_new, chopDist, simultaneousCollisionTime, true);

				change = true;
			}
		}

		return change;
	}

	/// <summary>
	/// Registers every trigger component on objects found by a zero-length cast at the start
	/// position. OnAimLineEnter is not called and no events are added. The ignore list is not
	/// applied here, and GenerateAimLine does not use the return value.
	/// </summary>
	static private bool FindInitialTriggers(GenerationData in_data, GenerationStep out_initial, List<AimLineInvalidator> out_invalidators) {
		bool change = false;

		int collectableMask = LayerUtils.LayerToMask(LayerConstant.COLLECTABLE_TRIGGER);

		// Sphere cast just to make sure we analyze both anything in current range and anything that might be in range if we moved any direction for a bit.
        RaycastHit[] hitResults = Physics.SphereCastAll(out_initial.m_position, in_data.m_params.m_objectRadius, in_data.m_params.m_startVelocity.normalized, 0.0f, collectableMask);
		for(int ii = 0 ; ii < hitResults.Length ; ++ii) {
			IAimLineTrigger[] triggers = hitResults[ii].collider.GetComponents<IAimLineTrigger>();
			for (int ji = 0; ji < triggers.Length; ++ji) {
				InteractionHistory history = null;
				in_data.m_establishedHistory.TryGetValue(hitResults[ii].collider.gameObject, out history);
				if (history == null && triggers[ji].TriggerShouldCreateAimLineInteractionHistory()) {
					history = new InteractionHistory();
					in_data.m_establishedHistory[hitResults[ii].collider.gameObject] = history;
				}
				// A null history is stored when no trigger asked for one, matching how triggers
				// entered later are registered.
				in_data.m_activeTriggers[triggers[ji]] = history;

				AimLineInvalidator[] invalidators = hitResults[ii].collider.gameObject.GetComponents<AimLineInvalidator>();
				for (int ki = 0; ki < invalidators.Length; ++ki) {
					out_invalidators.Add(invalidators[ki]);
					in_data.m_activeTriggerInvalidators.Add(invalidators[ki]);
				}

				change = true;
			}
		}

		return change;
	}

	/// <summary>
	/// Lets every active trigger adjust out_new with its stored history, in dictionary enumeration
	/// order. Returns true if any trigger reported a change, though CalculateNextPosition does not
	/// use the result.
	/// </summary>
	static private bool ApplyActiveTriggers(GenerationData in_data, GenerationStep in_prev, GenerationStep out_new) {
		bool change = false;

		foreach(KeyValuePair<IAimLineTrigger, InteractionHistory> kvp in in_data.m_activeTriggers) {
			change |= kvp.Key.OnAimLineTimeInside(in_data.m_params.m_object, in_prev, out_new, kvp.Value);
		}

		return change;
	}

	/// <summary>
	/// Each field is interpolated linearly and vectors are not renormalized. Example: halfway
	/// between an up normal and an x normal gives a normal of length about 0.707.
	/// </summary>
	static public GroundPointProperties LerpGroundPointProperties(GroundPointProperties in_from, GroundPointProperties in_to, float in_fraction) {
		GroundPointProperties o_props = new GroundPointProperties();
		o_props.m_position = Vector3.Lerp(in_from.m_position, in_to.m_position, in_fraction);
		o_props.m_normal = Vector3.Lerp(in_from.m_normal, in_to.m_normal, in_fraction);
		o_props.m_slope = Vector3.Lerp(in_from.m_slope, in_to.m_slope, in_fraction);
		o_props.m_right = Vector3.Lerp(in_from.m_right, in_to.m_right, in_fraction);
		o_props.m_dot = in_from.m_dot * (1.0f - in_fraction) + in_to.m_dot * in_fraction;

		return o_props;
	}
}
