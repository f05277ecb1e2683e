/*
 * Declares ScreenLayer, a Layer subclass that adds no members.
 */
using UnityEngine;
using utils;

namespace Engine {
	public class ScreenLayer : Layer {
	}
}
