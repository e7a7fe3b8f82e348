using UnityEngine;

/// <summary>
/// Marker component that tags a spawnable object with its design. Spawned toy designs are expected
/// to carry it.
/// </summary>
public class ToyDesignNameContainer : MonoBehaviour {   
    //To spawn a wellmade toyDesign, please make I have to make sure they have this component attached.

    public enum ToyDesignName
    {
        /// <summary>
        /// NONE is -1, so STATIC is 0. Each "count" comment is the underlying value plus one, which
        /// makes COUNT's value (86) the number of real designs.
        /// </summary>
        NONE = -1,              //count: 0 (None)
        STATIC,                 //count: 1
        SUPER_BOUNCER,          //count: 2
        CIRCLE_ONEHIT,          //count: 3
        CIRCLE_TWOHIT,          //count: 4
        CIRCLE_THREEHIT,        //count: 5
        SQUARE_ONEHIT,          //count: 6
        SQUARE_TWOHIT,          //count: 7
        SQUARE_THREEHIT,        //count: 8
        TRIANGLE_ONEHIT,        //count: 9
        TRIANGLE_TWOHIT,        //count: 10
        TRIANGLE_THREEHIT,      //count: 11
        PART_RAGE_DESTRUCTIBLE, //count: 12
        CANNON,                 //count: 13
        SPIN_POLE,              //count: 14
        FAN,                    //count: 15
        SHOUTER_EASY,           //count: 16
        SHOUTER_MEDIUM,         //count: 17
        SHOUTER_HARD,           //count: 18
        PORTALS,                //count: 19
        TOTEM_POLE,             //count: 20
        FOOTBALL,               //count: 21
        HOLE,                   //count: 22
        COLLECTIBLE_COINS,      //count: 23
        FRUIT_APPLE,            //count: 24
        FRUIT_ORANGE,           //count: 25
        FRUIT_PINEAPPLE,        //count: 26
        FRUIT_STRAWBERRY,       //count: 27
        FRUIT_WATERMELON,       //count: 28
        FRUIT_PUMPKIN,          //count: 29
        FRUIT_COCONUT,          //count: 30
        TREASURE_CHEST,         //count: 31
        COLLECTIBLE_PATROLLER,  //count: 32
        COLLECTIBLE_ROAMER,     //count: 33
        COLLECTIBLE_FLEER,      //count: 34
        TNT_EXPLODABLE,         //count: 35
        PATROLLER_EASY,         //count: 36
        PATROLLER_MEDIUM,       //count: 37
        PATROLLER_HARD,        //count: 38
        FLEER_EASY,             //count: 39
        FLEER_MEDIUM,          //count: 40
        FLEER_HARD,             //count: 41
        ROAMER_EASY,            //count: 42
        ROAMER_MEDIUM,         //count: 43
        ROAMER_HARD,           //count: 44
        POPUP_EASY,             //count: 45
        POPUP_MEDIUM,          //count: 46
        POPUP_HARD,            //count: 47
        SHIELDED_EASY,          //count: 48
        SHIELDED_MEDIUM,       //count: 49
        SHIELDED_HARD,         //count: 50
        SHOOTER_EASY,           //count: 51
        SHOOTER_MEDIUM,        //count: 52
        SHOOTER_HARD,          //count: 53
        COLLECTIBLE_OBJECTIVE,  //count: 54
        MAIL_COLLECTABLE,       //count: 55
        PIG_CAR_EASY,           //count: 56
        PIG_CAR_MEDIUM,        //count: 57
        PIG_CAR_HARD,          //count: 58
        PIG_FLEER_EASY,         //count: 59
        PIG_FLEER_MEDIUM,       //count: 60
        PIG_FLEER_HARD,         //count: 61
        PIG_PATROLLER_EASY,     //count: 62
        PIG_PATROLLER_MEDIUM,   //count: 63
        PIG_PATROLLER_HARD,     //count: 64
        PIG_POPUP_EASY,         //count: 65
        PIG_POPUP_MEDIUM,       //count: 66
        PIG_POPUP_HARD,         //count: 67
        PIG_ROAMER_EASY,        //count: 68
        PIG_ROAMER_MEDIUM,      //count: 69
        PIG_ROAMER_HARD,        //count: 70
        PIG_ROLLING_BOMB,       //count: 71        
        PIG_SHIELDED_EASY,      //count: 72
        PIG_SHIELDED_MEDIUM,    //count: 73
        PIG_SHIELDED_HARD,      //count: 74
        PIG_SHOUTER_EASY,       //count: 75
        PIG_SHOUTER_MEDIUM,     //count: 76
        PIG_SHOUTER_HARD,       //count: 77
        PIG_STATIC_EASY,        //count: 78
        PIG_STATIC_MEDIUM,      //count: 79
        PIG_STATIC_HARD,        //count: 80
        COLLECTIBLE_POWERUP_WARP,       //count: 81
        COLLECTIBLE_POWERUP_AIMLINE,    //count: 82
        COLLECTIBLE_POWERUP_BOUNCER,    //count: 83
        COLLECTIBLE_POWERUP_STICKY,     //count: 84
        /// <summary>
        /// Add new designs here, just before COUNT. Unity stores enum fields as integers, so
        /// inserting or reordering entries above this point would change which design every saved
        /// m_eToyDesignName refers to.
        /// </summary>
        COLLECTIBLE_POWERUP_ICEWAND,    //count: 85 
    
        COUNT                   //count: 86. Should be the last one, as The size of the enum name array will judge it.
    };

    /// <summary>
    /// NONE means no design was chosen. At -1 it lies outside 0..COUNT-1, so it must be checked
    /// before being used as an index.
    /// </summary>
    public ToyDesignName m_eToyDesignName = ToyDesignName.NONE;
}
