/*
 * Reads the running Android package name once, caches it, and exposes flags that compare it with
 * two fixed package names.
 */
using UnityEngine;

namespace Platform
{
    public class BundleManager
    {
        static string s_id = null;
        public static string id 
        {
            get 
            {
				// The first access asks the current Unity activity for its package name through
				// JNI; the using blocks release the Java references afterwards.
				if(s_id == null)
				{
					using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
					{
						using (AndroidJavaObject context = jc.GetStatic<AndroidJavaObject>("currentActivity"))
						{
							s_id = context.Call<string>("getPackageName");
						}
					}
				}
				return s_id;
            }
        }

        public static bool superweapon
        {
            get { return id == "com.mitalia.Macro"; }
        } 

        public static bool flare
        {
            get { return id == "com.lanralio.projectmacro"; }
        }
    }
}
