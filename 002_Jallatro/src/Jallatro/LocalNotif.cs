/*
 * Holds the settings for one scheduled local notification and orders notifications by fire time,
 * so a sorted collection lists the earliest first.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Jallatro
{
	// Summary:
	//     Settings for use when scheduling a local notification.
	public class LocalNotif : IComparable
	{
	    // Summary:
	    //     The time that the notification should fire.
	    public DateTime fireDate;
	    //
	    // Summary:
	    //     The text that shows in the notification panel.
	    public string message;
	    //
	    // Summary:
	    //     An IDictionary that contains key-value pairs that can be read when the
	    //     user taps the notification's action button.
	    public IDictionary userInfo;

	    public LocalNotifType type;

	    public int CompareTo(object obj)
	    {
	    	int compareResult = 0;
	    	// Any other object, including null, compares as equal (result 0) rather than throwing.
	    	var notif = obj as LocalNotif;
	    	if(notif != null)
	    	{
	    		compareResult = fireDate.CompareTo(notif.fireDate);
	    	}
	    	return compareResult;
	    }
	}
}
