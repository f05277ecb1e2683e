// Stand-in for the MAT (Mobile App Tracking) SDK's binding: no tracking service is reached; the
// advertiser, the user and whether it is an existing user are kept and the session is only logged.
using UnityEngine;

namespace MATSDK
{
	public static class MATBinding
	{
		public static string AdvertiserId { get; private set; }
		public static string UserId { get; private set; }
		public static bool ExistingUser { get; private set; }

		public static void Init(string advertiserId, string conversionKey)
		{
			AdvertiserId = advertiserId;
		}

		public static void SetExistingUser(bool existing)
		{
			ExistingUser = existing;
		}

		public static void SetUserId(string userId)
		{
			UserId = userId;
		}

		public static void MeasureSession()
		{
			Debug.Log("[MAT] session of user " + UserId + (ExistingUser ? " (existing)" : " (new)") + " (no tracking service)");
		}
	}
}
