/*
 * Tests for the game's HTTP client against a local listener, and for the path optimizer and
 * pathfinder on small grids. HttpClientTests builds each client through Create, which routes the
 * success and failure callbacks into fields. Answered then steps frames until one of those fields
 * is set. The server's handler decides what each test receives, and the requests it records show
 * what the client sent. PathOptimizerTests gives the optimizer a line-of-sight check over a set of
 * blocked cells and compares the shortened path with hand-built point lists. One test runs the
 * full pathfinder over an int map, with the world grid set up around it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class HttpClientTests : EngineTest
	{
		/// <summary>
		/// Every reply carries X-Reply, so a test can check that reply headers reach OnSuccess;
		/// Content-Encoding is added only when an encoding is given.
		/// </summary>
		static void Reply(HttpListenerContext context, byte[] body, int status = 200, string encoding = null)
		{
			context.Response.AddHeader("X-Reply", "yes");
			if (encoding != null)
			{
				context.Response.AddHeader("Content-Encoding", encoding);
			}
			LocalServer.Reply(context, body, status);
		}

		/// <summary>
		/// Filled only by the callbacks; xUnit makes a new instance for each test, so every test
		/// starts with all three null.
		/// </summary>
		string m_data;
		string m_error;
		Dictionary<string, string> m_headers;

		net.HttpClient Create(string url)
		{
			net.HttpClient client = net.HttpClient.create(url);
			client.OnSuccess = (data, headers) => { m_data = data; m_headers = headers; };
			client.OnFailure = (message, headers) => { m_error = message; };
			return client;
		}

		bool Answered()
		{
			// True once either callback has run, within at most 400 frames.
			return RunUntil(() => m_data != null || m_error != null, 400);
		}

		[Fact]
		public void PostsItsBodyWithHeadersAndReturnsTheReplyWithItsHeaders()
		{
			using (LocalServer server = new LocalServer(c => Reply(c, Encoding.UTF8.GetBytes("{\"r\":1}"))))
			{
				net.HttpClient client = Create(server.Url + "rpc");
				// Setting postData makes the request a POST, as the recorded method shows.
				client.postData = Encoding.UTF8.GetBytes("hello");
				client.addHeader("X-Test", "signed");

				Assert.True(Answered());
				Assert.Equal("{\"r\":1}", m_data);
				// The server sent the name as X-Reply, and the header is found here under X-REPLY.
				Assert.Equal("yes", m_headers["X-REPLY"]);
				LocalServer.Request request = server.Requests[0];
				// One string checks the method, the path, the client's gzip Accept-Encoding, the
				// added header and the body in a single assertion.
				Assert.Equal("POST /rpc gzip signed hello", request.Method + " " + request.Path + " " + request.Headers["Accept-Encoding"] + " " + request.Headers["X-Test"] + " " + request.Body);
				// client still holds a reference, so this can be true only through an overloaded
				// ==; the test expects the client to count as destroyed once it has answered.
				Assert.True(client == null);
			}
		}

		[Fact]
		public void UnzipsAGzippedReply()
		{
			// The body is gzipped and the reply marked as gzip, so matching plain text shows the
			// client unzipped it.
			byte[] zipped = LocalServer.Gzip(Encoding.UTF8.GetBytes("unzipped text"));
			using (LocalServer server = new LocalServer(c => Reply(c, zipped, 200, "gzip")))
			{
				Create(server.Url + "config");
				Assert.True(Answered());
				Assert.Equal("unzipped text", m_data);
				Assert.Equal(new[] { "/config" }, server.Paths);
			}
		}

		[Fact]
		public void ReportsAFailedRequestAndAnUnreachableNetwork()
		{
			using (LocalServer server = new LocalServer(c => Reply(c, Encoding.UTF8.GetBytes("missing"), 404)))
			{
				Create(server.Url + "nothing");
				Assert.True(Answered());
				Assert.Null(m_data);
				// A 404 goes to OnFailure with a message that begins with the status code, and
				// OnSuccess never runs.
				Assert.StartsWith("404", m_error);
			}

			// Cleared so the second half sees only the offline error.
			m_error = null;
			// With the network reported unreachable, the client fails within one frame with
			// ERROR_NO_INTERNET_ACCESS.
			Application.internetReachability = NetworkReachability.NotReachable;
			try
			{
				Create("http://127.0.0.1:9/");
				EngineHost.RunFrame();
				Assert.Equal(net.HttpClient.ERROR_NO_INTERNET_ACCESS, m_error);
			}
			finally
			{
				// Set back to a reachable value even if the assertion fails, because this setting
				// outlives the test.
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			}
		}

		[Fact]
		public void TimesOutWhenTheServerDoesNotAnswer()
		{
			// The handler never replies, so the client can finish only by timing out.
			using (LocalServer server = new LocalServer(c => { }))
			{
				Create(server.Url + "slow");
				Assert.True(Answered());
				Assert.Null(m_data);
				Assert.Equal("HttpClient timed out on URL: " + server.Url + "slow", m_error);
				// The game clock's reading when the failure arrives places the client's timeout
				// close to ten seconds.
				Assert.InRange(Time.time, 9.9f, 10.5f);
			}
		}
	}

	public class PathOptimizerTests
	{
		// A 5x5 grid of unit cells; a segment may be walked when no blocked cell lies on it.
		static bool LineOfSight(Vector2 a, Vector2 b, HashSet<Vector2> blocked)
		{
			// Samples 51 points along the segment and rounds each to its nearest cell; a segment
			// that touches a blocked cell only between two samples still passes.
			int steps = 50;
			for (int i = 0; i <= steps; i++)
			{
				Vector2 p = Vector2.Lerp(a, b, i / (float)steps);
				if (blocked.Contains(new Vector2(Mathf.Round(p.x), Mathf.Round(p.y))))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Builds points from x,y pairs: Path(0, 0, 1, 0) gives (0,0) and (1,0); an odd count of
		/// numbers would throw on the last index.
		/// </summary>
		static List<Vector2> Path(params int[] xy)
		{
			List<Vector2> path = new List<Vector2>();
			for (int i = 0; i < xy.Length; i += 2)
			{
				path.Add(new Vector2(xy[i], xy[i + 1]));
			}
			return path;
		}

		[Fact]
		public void CutsTheCornerOfAnOpenGrid()
		{
			HashSet<Vector2> blocked = new HashSet<Vector2>();
			pathing.PathOptimizer optimizer = new pathing.PathOptimizer((a, b) => LineOfSight(a, b, blocked));
			List<Vector2> detailed = Path(0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 4, 1, 4, 2, 4, 3, 4, 4);

			// Passed by ref, so the optimizer may change the caller's detailed list.
			List<Vector2> result = optimizer.GetOptimizedPath(ref detailed, 10);

			// The start point is never a shortcut's end, so the path leaves it by its first step.
			Assert.Equal(Path(0, 0, 1, 0, 4, 4), result);
		}

		[Fact]
		public void KeepsTheCornerAroundABlockedCell()
		{
			// These cells lie on and below the diagonal, so no straight line from the first steps
			// reaches (4,4); the test checks only the two ends, at least one corner and that every
			// leg is clear.
			HashSet<Vector2> blocked = new HashSet<Vector2> { new Vector2(1, 1), new Vector2(2, 2), new Vector2(3, 3), new Vector2(2, 1), new Vector2(3, 2), new Vector2(3, 1) };
			pathing.PathOptimizer optimizer = new pathing.PathOptimizer((a, b) => LineOfSight(a, b, blocked));
			List<Vector2> detailed = Path(0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 4, 1, 4, 2, 4, 3, 4, 4);

			List<Vector2> result = optimizer.GetOptimizedPath(ref detailed, 10);

			Assert.Equal(new Vector2(0, 0), result[0]);
			Assert.Equal(new Vector2(4, 4), result[result.Count - 1]);
			Assert.True(result.Count >= 3);
			for (int i = 1; i < result.Count; i++)
			{
				Assert.True(LineOfSight(result[i - 1], result[i], blocked));
			}
		}

		[Fact]
		public void APathAroundOneCornerEndsAtItsGoal()
		{
			// Free cells are int.MaxValue; a block at x 1..4, z 0..3 sends the path up and then across.
			int[,] map = new int[95, 95];
			for (int x = 0; x < 95; x++)
			{
				for (int z = 0; z < 95; z++)
				{
					map[x, z] = (x >= 1 && x <= 4 && z <= 3) ? int.MinValue : int.MaxValue;
				}
			}
			Locomotor locomotor = new GameObject("mover").AddComponent<Locomotor>();
			locomotor.Offensive = true;
			pathing.Pathfinder pather = new pathing.Pathfinder { Start = new Vector2(0, 0), End = new Vector2(4, 4) };
			// The world grid exists only around findPath and update, and is disposed in finally
			// even if the assertion fails.
			world.WorldGrid.Init();
			try
			{
				pather.findPath(map, locomotor);
				// A single update returns Success here, so for this map the search finishes inside
				// that one call.
				Assert.Equal(pathing.Pathfinder.EResult.Success, pather.update());
			}
			finally
			{
				world.WorldGrid.Dispose();
				UnityEngine.Object.DestroyImmediate(locomotor.gameObject);
			}
			// OPath is read after the grid and the mover are gone, so the result stays usable
			// after cleanup.
			Assert.Equal(new Vector2(4, 4), pather.OPath[pather.OPath.Count - 1]);
		}

		[Fact]
		public void APathOfOnePointGivesAnEmptyPath()
		{
			pathing.PathOptimizer optimizer = new pathing.PathOptimizer((a, b) => true);
			List<Vector2> detailed = Path(2, 2);
			// A single point gives no path at all, not a path of one point.
			Assert.Empty(optimizer.GetOptimizedPath(ref detailed, 10));
		}
	}
}
