using UnityEngine;
using utils;
using Matrix;

namespace Engine {
	/// <summary>
	/// Declares nothing of its own; all behaviour comes from Layer.
	/// </summary>
	public class ScreenLayer : Layer {
	}
}
