/*
 * Holds the string keys used to read and write LocalStorage values, such as MUTED and FPS_COUNTER
 * written by KeyboardShortcuts.
 */
using System;
using UnityEngine;

public class LocalStorageConstants
{
    /// <summary>
    /// Writers and readers must use exactly the same string. Changing a value here means values
    /// stored under the old key are no longer found through it.
    /// </summary>
    public static String MUTED = "muted";
    public static String FTUE_COMPLETE = "ftue_complete";
    public static String FPS_COUNTER = "fps_counter";
    public static String LAST_REPLAYED_BATTLE = "LAST_REPLAYED_BATTLE";
    public static String K_BUTTON_ENABLED = "K_BUTTON_ENABLED";
    public static String HINT_INDEX = "hint_index";
    public static String HINT_INDEX_PVP = "hint_index_pvp";
    public static String HINT_INDEX_GUILD_BOSS = "hint_index_guild_boss";
    public static String BACKGROUND_TIMESTAMP = "background_time";
    public static String LOCAL_NOTIF_ENABLED_PREFIX = "LOCAL_NOTIF_ENABLED_PREFIX";
    public static String RATINGS_IMPRESSION_COUNT = "ratingsImpressionCount";
    public static String RATINGS_LASTSEEN_TIMESTAMP = "ratingsLastSeenTimestamp";
    public static String RATINGS_HAS_RATED_POSITIVE = "ratingsHasRatedPositive";
    public static String AUTO_MODE_ON = "auto_mode_on";
    public static String AUTO_MODE_PREFERRED_SPEED = "AUTO_MODE_PREFERRED_SPEED";
    public static String KONGREGATE_ID = "kid";
    public static String ARMY_VERSUS_ARMY_SPEED = "ARMY_VERSUS_ARMY_SPEED";
}
