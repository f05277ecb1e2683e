/*
 * Declares an error callback that receives a System Exception as its only argument.
 */
using System;

namespace daltezo.chat
{
	public delegate void OnErrorDelegate(Exception _error);
}
