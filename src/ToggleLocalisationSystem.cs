using UnityEngine;
//----------------------------------------------------
public class ToggleLocalisationSystem : AppSingleton<ToggleLocalisationSystem>
{
}
