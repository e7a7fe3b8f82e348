/*
 * Numbers the game's popups from 1 upward, ending with TOTAL, which comes out as 16, one more than
 * the fifteen real popups.
 */
using UnityEngine;
using System;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class PopupIDs
{
    // these have to be sequential
    public enum Popups
    {
        /// <summary>
        /// Starting at 1 rather than 0 lets 0 stand for no popup, and each later entry is the
        /// previous value plus one.
        /// </summary>
        ZAPPAR = 0x1,
        CREDITS,
        TOONS_TV,
        LEVEL_CARD,
        STORE,
        SALE,
        OUT_OF_ENERGY,
        MEDIA_CENTRE,
        ITEM_UNLOCKED,
        PIGS_UNLOCKED,
        NEW_UNLOCK,
        PAUSE_NEWS,
        PAUSE_MENU,
        SOCIAL_NEWS,
        MAP_ITEM_AWARD,
        TOTAL
    }
}
