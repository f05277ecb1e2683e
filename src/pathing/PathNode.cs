using UnityEngine;
using System.Collections.Generic;
using world;

namespace pathing{
	/// \brief
	/// Path node is a link in a chain of nodes, line-of-sight tied together. For example, a list of nodes from A to B,
	/// goes directly from A to B if they have line of sight to each other. However, if something is blocking, the immediate
	/// node to that location will not have valid line of sight. This system is used in movement systems to ensure entities
	/// move in steps directly from point to point, not as linear paths over long distances.
	/// 
	/// Example being:
	/// 
	/// A { ----> } B. A and B have line of sight to each other, so the path moves directly between A and B. However if there is a blocker
	/// in the way it creates two nodes, going across and around having line of sight between it's start and end points
	/// 
	/// A |------>B
	///    XXXXXXX
	///   C { --- } D
	/// 
	/// Here the A node and B nodes are part of a chain, an entitty will move from start to end of the chain across octagonal cells, 20.sqrt(2)
	/// diagonal line per step whilst having full line of sight. C and D however are not part of the chain since they are not linearly directed LOS
	/// to the start or end. This creates a lot of smoothness for velocity based movement from point to point with a chain of them
	/// 
	public class PathNode
	{
		/// Previous node in chain, if null then this is a head node
		private PathNode m_before;
		/// Next node in chain, if null then this is a tail node
		/// The only public access to control linkage is to set m_next, calling it causes a reverse linkage to happen for \see m_before
		private PathNode m_next;
		/// Start point of LOS line to end point
		private Vector2? m_startPoint;
		/// End pont of LOS line, termination 
		private Vector2? m_endPoint;

		public PathNode()
		{

		}

		/// \see m_startPoint
		public Vector2 StartPoint {
			get{ return ( m_startPoint.HasValue ) ? m_startPoint.Value : Vector2.zero;}
			set{ m_startPoint = value; }
		}
		/// \see m_endPoint
		public Vector2 EndPoint {
			get{ return ( m_endPoint.HasValue ) ? m_endPoint.Value : Vector2.zero; }
			set{ m_endPoint = value; }
		}
		/// calls m_before, returns node
		/// if node passed in, before x->y, setting before to x would result in y->x, setting node m_before's m_next value to it
		public PathNode Before
		{
			get{ return m_before; }
			// Setting a link also sets the back-link on the other node; the old neighbour is not
			// unlinked.
			set{ m_before = value; if( m_before != null ) m_before.m_next = this; }
		}
		/// calls m_next, returns node
		public PathNode Next
		{
			get{ return m_next; }
			set{ m_next = value; if( m_next != null ) m_next.m_before = this; }
		}
		/// returns true is node has no linkage backwards, is null
		public bool IsHead()
		{
			return m_before == null;
		}
		
		/// returns true is node has no linkage forwards, is null
		public bool IsTail()
		{
			return m_next == null;
		}
		
		/// traverses chain of nodes to see if a node appears somewhere in linkage before this one
		public bool ComesAfter( PathNode node )
		{
			var iterator = Before;
			while( iterator != null )
			{
				if( iterator == node ) return true;
				iterator = iterator.Before;
			}
			
			return false;
		}

		/// traverses chain of nodes back, until it finds the first node with no "Before" linkage, returns it
		public PathNode GetHead()
		{
			var node = this;
			while( node.Before != null ) node = node.Before;
			return node;
		}
		
		/// traverses chain of nodes forwards, until it finds the first node with no "Next" linkage, returns it
		public PathNode GetTail()
		{
			var node = this;
			while( node.Next != null ) node = node.Next;
			return node;
		}
		
		/** \brief
		 * Node generates points between start and end
		 * 
		 * \param[in,out] output list to fill with points from start to end point at a given step size
		 * \param[in,default(1f)] stepSize distance at which points jump out
		 */
		///Node class, acts as a double linked list with very very node having LOS
		public void GetDetailPoints( ref List< Vector2 > output, float stepSize = 1f )
		{
			if( !m_startPoint.HasValue || !m_endPoint.HasValue ) return;
			
			Vector2 next = m_endPoint.Value - m_startPoint.Value;
			float mag = next.magnitude;
			next = next.normalized;
			
			// The tail emits points down to the end, so the final point lands on or near EndPoint;
			// other nodes stop a step short, leaving the next node to supply its own start region.
			var addToStep = ( IsTail() ) ? 0f : stepSize;
			
			var stepped = stepSize;
			
			// Points start one step past StartPoint, and StartPoint itself is never added.
			// Example: length 3, step 1 gives 1, 2 and 3 for a tail, and 1 and 2 otherwise.
			while( mag >= stepSize + addToStep )
			{
				output.Add( m_startPoint.Value + ( next * stepped ) );
				mag -= stepSize;
				stepped += stepSize;
			}
		}
	}
}
