/*
 * Event data holding one settable text Message, for handlers reporting a load failure.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System;

namespace GoogleMobileAds.Api{
public class AdFailedToLoadEventArgs:EventArgs{
		public string Message {
			get;
			set;
		}
	}
}
