/*
 * Makes a final-objective origin respond only to collect-type room objectives.
 */
using UnityEngine;

public class CollectFinalObjectiveOrigin : FinalObjectiveOrigin
{
	public override ObjectiveUtils.ObjectiveTypes GetObjectiveType()
	{
		return ObjectiveUtils.ObjectiveTypes.COLLECT;
	}
}
