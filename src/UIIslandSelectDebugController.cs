/*
 * Each frame, sets this object active according to the debug UI toggle system.
 */
using UnityEngine;

public class UIIslandSelectDebugController : MonoBehaviour 
{
  void Update()
  {
    gameObject.SetActive(AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI());
  }
  
  public void OnPressedDigimarcUnlock()
  {
    PluginHandler handler = AppSingleton<PluginHandler>.GetInstance();

    if(handler == null)
    {
      return;
    }

  }	
}
