using U = UnityEngine;
using System.Collections.Generic;
#if UNITY_EDITOR
using UE = UnityEditor;
#endif

namespace pathing
{
	/************************************************************************************/
	public class Pathfinder
	{
		/********************************************************************************/
		public U.Vector2	Start	= new U.Vector2();	
		public U.Vector2	End		= new U.Vector2();	

		public int								Id;			
		public List<U.Vector2>					Path;		
		
		public List<U.Vector2>					OPath;		
		public int								Cost;		

		private int								m_size; 			// extent of map (squared)
		private int[,]							m_map;				// local clone of the navigation map

		private U.Vector2[]		m_directions = new U.Vector2[]		// used for path pain walking (down from end)
								{
									new U.Vector2( 0,  1),
									new U.Vector2( 1,  0),
									new U.Vector2( 0, -1),
									new U.Vector2(-1,  0)
								};

		private bool			m_checkedQuick		= false;		// early out path attempt done
		private int				m_scale				= 1;			// scale factor between world space and nav grid - 1 = 1:1
		private int				m_bestDepth			= int.MaxValue;	// depth of path found to target (based on floodfill pass)
		


		/********************************************************************************/
		public enum EResult
		{
			Success,
			Failure,
			Continue
		}



		/********************************************************************************/
		/********************************************************************************/
		/********************************************************************************/
		//	SETUP
		/********************************************************************************/
		public EResult findPath(int[,] map, Locomotor locomotor)
		{
			Start.x = U.Mathf.Round(Start.x);
			Start.y = U.Mathf.Round(Start.y);
			End.x = U.Mathf.Round(End.x);
			End.y = U.Mathf.Round(End.y);
			Cost = 0;

			m_size	= 95;
			m_map	= (int[,])map.Clone();					// clone it, floodfill will destroy the map as it goes

			Start.x = U.Mathf.Clamp(Start.x, 0, (m_size - 1));
			Start.y = U.Mathf.Clamp(Start.y, 0, (m_size - 1));
			
			if (locomotor.Hover)						// if this is a hover just clear out the obstacles
			{
				clearId(int.MinValue);
			}

			if (!locomotor.Offensive)					// clear out all offensive cells - will be dropped in updateLocomotor if not valid
			{
				clearOffensive();
			}

			int startx = (int)Start.x;
			int starty = (int)Start.y;
			int startindex = m_map[startx, starty];
			if (world.WorldGrid.instance.isObstruction(startindex))	// start is in an obstacle cell - clear it out - in case start gets deposited in there
			{
				clearId(startindex);
			}
			else
			{
				if (startindex == int.MinValue)
				{
					U.Vector3 pos = world.WorldGrid.instance.getClearPos(startx, starty, 0, 0, locomotor.Hover, locomotor.Offensive, locomotor.isLarge(), null);
					Start.x = pos.x;
					Start.y = pos.z;
				}
			}

			if (locomotor.isLarge())								// can this sized mech really get through here?
			{
				closeGaps();
			}

			return EResult.Continue;
		}


		/********************************************************************************/
		public EResult update()
		{
			if (!m_checkedQuick)
			{
				m_checkedQuick = true;

				if (pathLOS(Start, End))					// quick LOS test, if clear, set the path and go
				{
					OPath = new List<U.Vector2>(2)
					{
						Start,
						End
					};
					return EResult.Success;
				}
			}
			
			if (iterative())							// iterative breadth first search - depth amount per frame
			{
				if (m_bestDepth == int.MaxValue)		// there is no path between these, report the failure.  
				{
					return EResult.Failure;
				}
				else if (doPath())						// found a path, do the pathing pain walk!
				{
					return EResult.Success;
				}
			}

			return EResult.Continue;
		}



		/********************************************************************************/
		/********************************************************************************/
		//	INTERNAL
		/********************************************************************************/
		private void clearId(int id)
		{
			for (int j = 0 ; j < m_size; ++j)		// build the map
			{
				for (int i = 0 ; i < m_size; ++i)
				{
					if (m_map[i, j] == id)
					{
						m_map[i, j] = int.MaxValue;
					}
				}
			}
		}

		private void closeGaps()					// close one cell gaps so large bots can't squeeze through - needed for open part walls
		{
			for (int j = 0 ; j < m_size; ++j)		// build the map
			{
				for (int i = 0 ; i < m_size; ++i)
				{
					int val = m_map[i, j];
					if (val == int.MaxValue)						// only clear out free spaces here of course
					{
						if (world.WorldGrid.instance.isOneCellGap(i, j, true, m_map))
						{
							m_map[i, j] = int.MinValue;
						}
					}
				}
			}
		}

		private void clearOffensive()
		{
			for (int j = 0 ; j < m_size; ++j)
			{
				for (int i = 0 ; i < m_size; ++i)
				{
					if (world.WorldGrid.instance.isOffensive(i, j))
					{
						m_map[i, j] = int.MaxValue;
					}
				}
			}
		}

		private bool doPath()
		{
			if (m_bestDepth != int.MaxValue)
			{
				int pathx = (int)End.x;
				int pathz = (int)End.y;
				Path = new List<U.Vector2>();
					
				getPath(pathx, pathz);
				Path.Reverse();
	
				optimisePathWithCorners();
				return true;
			}
			return false;
		}


		/********************************************************************************/
		/********************************************************************************/
		//	PATHING PAIN
		/********************************************************************************/


		/********************************************************************************/
		// PINCH PASS - chops out unecessary points - can take a little while
		private void optimisePathWithCorners()
		{
			OPath = new List<U.Vector2>();

			int count = 0;
			int max = 999;

			int sindex			= 0;
			int fromIndex		= 0;
			int cornerIndex		= 0;
			int toIndex			= 0;

			while ((sindex < Path.Count - 1) && (count < max))
			{
				count++;

				getNextSegmentToOptimise(ref Path, sindex, out fromIndex, out cornerIndex, out toIndex);		// get the next qualifying segment to apply painpain
				optimizePathSegmentAndAddToOptimizedPath(ref Path, fromIndex, cornerIndex, toIndex, ref OPath);	// pull the segment and walk the pain

				sindex = toIndex;
			}

			getOptimisedSegmentWalkingForwardAndBackwards(ref OPath);
		}

		/********************************************************************************/
		private void getNextSegmentToOptimise(ref List<U.Vector2> path, int sIndex,							// start looking along the path from here
											  out int fromIndex, out int cornerIndex, out int toIndex)		// corner positionIndex in the path being optimised
		{
			// find the next corner
			int new_cornerIndex = findNextCornerIndex(ref path, sIndex);

			if (new_cornerIndex == path.Count - 1)
			{
				// we are at the end, without finding a new corner, use the midpoint
				fromIndex = sIndex;
				toIndex = path.Count - 1;
				cornerIndex = fromIndex + ((int)(toIndex - fromIndex) >> 1);
			}
			else
			{
				// find the next corner after that one
				int new_toIndex = findNextCornerIndex(ref path, new_cornerIndex);

				fromIndex = sIndex;
				cornerIndex = new_cornerIndex;
				toIndex = new_toIndex;
			}
		}

		/********************************************************************************/
		// find a next corner nextCorner, a point where
		// such optimization is not possible
		int findNextCornerIndex(ref List<U.Vector2> path, int sIndex)
		{
			U.Vector2 currentDirection = U.Vector2.zero;

			// walk along the path to find next corner
			for (int positionIndex = sIndex; positionIndex < path.Count-1; positionIndex++)
			{
				U.Vector2 position = path[positionIndex];
				U.Vector2 nextPos = path[positionIndex + 1];

				U.Vector2 direction;
				getDirection(ref position, ref nextPos, out direction);

				if (System.Math.Abs(currentDirection.magnitude) < 0.001f)
				{
					currentDirection = direction;						// the first step from the start position, so set it as the current direction
				}
				else
				{
					if (!isSameDirection(ref currentDirection, ref direction))		// the of the next step is not the same direction as the last, so we have a corner!
					{
						return positionIndex;
					}
				}
			}

			// we failed to find a corner, so just return the last point
			return path.Count - 1;
		}


		/********************************************************************************/
		void getDirection(ref U.Vector2 position, ref U.Vector2 nextPosition, out U.Vector2 direction)
		{
			direction = nextPosition - position;
			direction.Normalize();
		}

		/********************************************************************************/
		bool isSameDirection(ref U.Vector2 dir1, ref U.Vector2 dir2)
		{
			// check if the direction is the same
			return System.Math.Abs(dir1.x - dir2.x) < 0.01f && System.Math.Abs(dir1.y - dir2.y) < 0.01f;
		}
		
		/********************************************************************************/
		void optimizePathSegmentAndAddToOptimizedPath(ref List<U.Vector2> path, int fromIndex, int cornerIndex, 
													  int toIndex, ref List<U.Vector2> oPath)
		{
			//Get the segment, taking into account that the previous corner is an optimised way point so we should
			//not include it in the optimising.
			List<U.Vector2> segmentToOptimize = path.GetRange(fromIndex, U.Mathf.Min(toIndex - fromIndex + 1, path.Count - fromIndex));

			//The corner position relative to the current segment
			int relativeCornerIndex = getRelativeCornerIndex(fromIndex, toIndex, cornerIndex);

			getOptimisedSegmentWalkingBothDirections(ref segmentToOptimize, relativeCornerIndex);
			getOptimisedSegmentWalkingForwardAndBackwards(ref segmentToOptimize);
			oPath.AddRange(segmentToOptimize);
		}

		/********************************************************************************/
		int getRelativeCornerIndex(int fromIndex, int toIndex, int cornerIndex)
		{
			float fraction = U.Mathf.InverseLerp(fromIndex, toIndex, cornerIndex);
			return U.Mathf.FloorToInt((toIndex - fromIndex) * fraction);
		}

		/********************************************************************************/
		// Optimize a line segment by walking both stepwise in both ends.
		// The smallest of the two steps are taken in order to make an even sampling.
		void getOptimisedSegmentWalkingBothDirections(ref List<U.Vector2> oSegment, int relativeCornerIndex)
		{
			float kMinPositionIndex = 0;
			float kMaxPositionIndex = oSegment.Count - 1;
			float minLength = relativeCornerIndex - kMinPositionIndex;
			float maxLength = kMaxPositionIndex - relativeCornerIndex;
			float lerp = U.Mathf.Max(minLength, maxLength);
			float minlerp = minLength / lerp;
			float maxlerp = maxLength / lerp;

			int kMinIndex = U.Mathf.FloorToInt(kMinPositionIndex);
			int kMaxIndex = U.Mathf.FloorToInt(kMaxPositionIndex);
			while (kMinIndex < kMaxIndex)
			{
				U.Vector2 kMinPos = oSegment[kMinIndex];
				U.Vector2 kMaxPos = oSegment[kMaxIndex];

				if (pathLOS(kMinPos, kMaxPos))											// try remaining path between both indices
				{
					int segmentLength = ((kMaxIndex - kMinIndex) - 1);
					if (segmentLength > 0)												// can this pass be done - cuts squash useless steps out
					{
						oSegment.RemoveRange(kMinIndex + 1, segmentLength);				// if it now has an LOS then remove the steps in between
						return;
					}
				}

				kMinPositionIndex += minlerp;                                                        // Walk the on step
				kMaxPositionIndex -= maxlerp;

				kMinIndex = U.Mathf.FloorToInt(kMinPositionIndex);        // Cast the floats to ints
				kMaxIndex = U.Mathf.FloorToInt(kMaxPositionIndex);
			}
		}
		/********************************************************************************/
		//
		void getOptimisedSegmentWalkingForwardAndBackwards(ref List<U.Vector2> oPath)
		{
			// we only want to do a start-to-end and an end-to-start optimisation, not all combinations (is slow as a result)
			bool startToFinish = true;
			bool potentialSimplification = false;
			do
			{
				potentialSimplification = false;

				if (startToFinish)
				{
					// start to end
					for (int i = 0; i < oPath.Count - 1; ++i)
					{
						for (int j = oPath.Count-1; j > i-1; --j)														// j > i-1 instead of i so the the segment of length 1/2 gets simplified out too
						{
							U.Vector2 p1 = oPath[i];
							U.Vector2 p2 = oPath[j];
							
							if (pathLOS(p1, p2))
							{
								int segmentLength = ((j - i) - 1);
								if (segmentLength > 0)																	// can this pass be done - cuts squash useless steps out
								{
									oPath.RemoveRange(i + 1, segmentLength);											// if it now has an LOS then remove the steps in between
									potentialSimplification = true;
									break;																				// break from for j
								}
							}
						}

						if (potentialSimplification)
						{
							break;																						// break from for i
						}
					}
				}
				else
				{
					// end to start
					for (int i = oPath.Count - 1; i >= 0; --i)
					{
						for (int j = 0; j < i - 1; ++j)
						{
							U.Vector2 p1 = oPath[i];
							U.Vector2 p2 = oPath[j];
							
							if (pathLOS(p1, p2))
							{
								int segmentLength = ((i - j) - 1);
								if (segmentLength > 0)																	// can this pass be done - cuts squash useless steps out
								{
									oPath.RemoveRange(j + 1, segmentLength);											// if it now has an LOS then remove the steps in between
									potentialSimplification = true;
									break;																				// break from for j
								}
							}
						}

						if (potentialSimplification)
						{
							break;																						// break from for i
						}
					}
				}

				startToFinish = !startToFinish;

			} while (potentialSimplification);
		}

		/********************************************************************************/
		// line of sight function using the current navigation map	
		private bool pathLOS(U.Vector2 p1, U.Vector2 p2)
		{
			U.Vector2 step = p2;	// grab target
			step -= p1;				// subtract source
			float length = step.magnitude;	// get length from result vector
			step.Normalize();				// normalize the vector
			
			const float STEP_DIST = 0.25f;
			step *= STEP_DIST;				// take our step

			float pos = 0;
			while(pos < length)
			{
				int i = U.Mathf.RoundToInt(p1.x);
				int j = U.Mathf.RoundToInt(p1.y);
				if (m_map[i,j] < 0)
				{
					return false;
				}
				pos += STEP_DIST;
				p1 += step;
			}
			
			return true;
		}

		/********************************************************************************/
		private void getPath(int x, int z)					// painpain walking from goal back to start, along cheapest route
		{
			Path.Add(new U.Vector2((float)(x * m_scale), (float)(z * m_scale)));		// get the consolidated path from this loop
			
			if ((x == Start.x) && (z == Start.y))										// don't burrow into walls looking for the start!
				return;
			
			int index = int.MaxValue;
			int dir = 0;
			int j = 0;
			foreach (U.Vector2 d in m_directions)
			{
				int i = (int)(x + d.x);
				int k = (int)(z + d.y);
				
				if ((i >= 0) && (i < m_size) && 
					(k >= 0) && (k < m_size))
				{
					int v = m_map[i, k];
					if ((v >= 0) && (v < index))
					{
						dir = j;
						index = v;
					}
				}
				
				j++;
			}
			
			getPath((int)(x + m_directions[dir].x), (int)(z + m_directions[dir].y));
		}



		/********************************************************************************/
		// BEGIN AGAIN!!!!
		/********************************************************************************/
		bool iterative()
		{
			Dictionary<int, U.Vector3> backlog = new Dictionary<int, U.Vector3>();
			LinkedList<U.Vector3> sourceQueue = new LinkedList<U.Vector3>();

			sourceQueue.AddFirst(new U.Vector3(Start.x, Start.y, 0.0f));

			while (sourceQueue.Count > 0)
			{
				U.Vector3 current = sourceQueue.First.Value;
				sourceQueue.RemoveFirst();
				Cost++;

				int x = (int)current.x;
				int z = (int)current.y;
				int depth = (int)current.z;
				int key = x << 16 | z;
			
				backlog.Remove(key);
				
				if ((x == End.x) && (z == End.y))							// updated the best depth
				{
					m_bestDepth = depth;
				}
				m_map[x, z] = depth;										// set the value on the map
				
				int newDepth = depth + 1;
				if (newDepth >= m_bestDepth)								// can't find a less costly path from here!
				{
					continue;
				}
				
				foreach (U.Vector2 d in m_directions)
				{
					int i = (int)(x + d.x);
					int j = (int)(z + d.y);
					
					if ((i < 0) || (i >= m_size) || (j < 0) || (j >= m_size)) continue;			// out of bounds
					if((newDepth >= m_map[i, j]) || (m_map[i, j] < 0)) continue;				// if this is an obsctacle or the cost is too great, don't expand this

					key = i << 16 | j;
					bool exists = false;
					if (backlog.ContainsKey(key))								// if the cell is already queued, if so need to replace if this is better
					{
						U.Vector3 v = backlog[key];
						exists = (v.z >= newDepth);								// fewer moves to here!
					}
					if (!exists)												// add the new costs
					{
						U.Vector3 v = new U.Vector3(i, j, newDepth);
						backlog[key] = v;
						sourceQueue.AddLast(v);
					}
				}
			}
			
			return true;
		}
		
	
		/********************************************************************************/
		//
		public void draw(U.Material material)
		{
			U.GL.PushMatrix();
			material.SetPass(0);
			U.GL.LoadProjectionMatrix(U.Camera.main.projectionMatrix);
			
			// draw the shapes
			U.GL.Begin(U.GL.QUADS);
			if (Path != null)
			{
				// colour and quad the cells
				U.GL.Color(new U.Color(1, 0, 0, 1));
				
				foreach(U.Vector2 v in Path)
				{
					drawQuad((int)v.x, (int)v.y);
				}

				U.GL.Color(new U.Color(0, 0, 1, 1));
								
				foreach(U.Vector2 v in OPath)
				{
					drawQuad((int)v.x, (int)v.y);
				}
			}
				
			U.GL.End(); 		// done with quads
			
			// draw the accutal path
			if (Path != null)
			{
				float zoff = 0.01f;
				
				// lines for the path
				U.GL.Begin(U.GL.LINES);
				
				// lines for the path
				U.GL.Color(new U.Color(1, 1, 1, 1));
				
				// start the chain at the beginning
				U.GL.Vertex3(Start.x, zoff, Start.y);
				U.GL.Vertex3(OPath[0].x, zoff, OPath[0].y);
				for (int i = 0; i < OPath.Count - 1; ++i)
				{
					U.Vector2 a = OPath[i];
					U.Vector2 b = OPath[i + 1];
					U.GL.Vertex3(a.x, zoff, a.y);
					U.GL.Vertex3(b.x, zoff, b.y);
				}
			
				U.GL.End();
			}
							
			U.GL.PopMatrix();
		}
		
		
		/********************************************************************************/
		// given square coords u,v draw the two triangles of a quad at that point
		void drawQuad(int x, int z)
		{
			float zoff	= 0.01f;
			float px	= x - 0.5f;
			float pz	= z - 0.5f;
			
			U.GL.TexCoord2(0, 0);
			U.GL.Vertex3(px, zoff, pz);
			U.GL.TexCoord2(0, 1);
			U.GL.Vertex3(px, zoff, pz + 1);
			U.GL.TexCoord2(1, 1);
			U.GL.Vertex3(px + 1, zoff, pz + 1);
			U.GL.TexCoord2(1, 0);
			U.GL.Vertex3(px + 1, zoff, pz);
		}
		
		
	}
	
}
