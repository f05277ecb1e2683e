/*
 * Holds one static Transform array, ResourceUI, shared by all instances.
 */
using UnityEngine;

using utils;

public class PlayerStats : MonoBehaviour {
	
	//
	// Variables
	//
	
	public static Transform[] ResourceUI;

	
}
