/*
 * Analytics contract: Init, plus CreateData, which takes an AnalyticMicroEvents value and any
 * number of string parameters.
 */
using UnityEngine;
using Rcs;

public interface IAnalyticsEventSystem
{
	void Init();

	void CreateData( AnalyticMicroEvents in_dataName, params string[] in_params );
}
