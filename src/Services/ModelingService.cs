/*
 * Helpers append geometry to a flat vertex list (x, y, z per vertex) and a triangle index list.
 * Each new vertex index is taken as vertices.Count / 3 before appending. Disks use a centre vertex
 * and segments + 1 ring points, where the last point repeats the first at 2π. Winding order
 * decides which side faces out.
 */
using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Mesh generation service.
/// </summary>
public class ModelingService
{
	#region Private helpers used by template geometry

	/// <summary>
	/// Only Y comes from baseRing. The radius is radiusBase, and sX and sZ stretch the circle into
	/// an ellipse: radius 5 with sX 1.2 gives x 6 at angle 0.
	/// </summary>
	private static void AddBottomDisk(List<double> vertices, List<int> indices, int segments, ProfilePoint baseRing, double radiusBase, double sX, double sZ)
	{
		double yB = baseRing.Y;
		int centerIdx = vertices.Count / 3;
		vertices.AddRange([0.0, yB, 0.0]);
		int ring0 = vertices.Count / 3;
		for (int s = 0; s <= segments; s++)
		{
			double a = 2.0 * Math.PI * s / segments;
			double c = Math.Cos(a);
			double si = Math.Sin(a);
			vertices.AddRange([radiusBase * c * sX, yB, radiusBase * si * sZ]);
		}
		for (int s = 0; s < segments; s++)
			indices.AddRange([centerIdx, ring0 + s, ring0 + s + 1]);
	}

	private static void AddInsideFloorCap(List<double> vertices, List<int> indices, int segments, double rInner, double y)
	{
		if (rInner <= 0) return;
		int centerIdx = vertices.Count / 3;
		vertices.AddRange([0.0, y, 0.0]);
		int ring0 = vertices.Count / 3;
		for (int s = 0; s <= segments; s++)
		{
			double a = 2.0 * Math.PI * s / segments;
			double c = Math.Cos(a);
			double si = Math.Sin(a);
			vertices.AddRange([rInner * c, y, rInner * si]);
		}
		// Wound centre, s+1, s: the reverse of the bottom disk, so the inner floor faces up.
		for (int s = 0; s < segments; s++)
			indices.AddRange([centerIdx, ring0 + s + 1, ring0 + s]);
	}

	/// <summary>
	/// Vertex r of segment s sits at start + s * ringsPerSeg + r. Since s + 1 reaches segments,
	/// each block needs (segments + 1) * ringsPerSeg vertices.
	/// </summary>
	private static void AddTopRing(List<double> vertices, List<int> indices, int segments, int outerStart, int outerRingsPerSeg, int innerStart, int innerRingsPerSeg, bool[,]? cellInHole = null)
	{
		for (int s = 0; s < segments; s++)
		{
			for (int r = 0; r < outerRingsPerSeg - 1; r++)
			{
				int a = outerStart + s * outerRingsPerSeg + r;
				int b = outerStart + s * outerRingsPerSeg + r + 1;
				int c = outerStart + (s + 1) * outerRingsPerSeg + r;
				int d = outerStart + (s + 1) * outerRingsPerSeg + r + 1;
				indices.AddRange([a, b, c, c, b, d]);
			}
		}

		// An innerStart of 0 means there is no inner surface. The inner grid uses reversed winding
		// and skips any cell flagged in cellInHole[s, r].
		if (innerStart > 0)
		{
			for (int s = 0; s < segments; s++)
			{
				for (int r = 0; r < innerRingsPerSeg - 1; r++)
				{
					if (cellInHole is not null && cellInHole[s, r]) continue;
					int a = innerStart + s * innerRingsPerSeg + r;
					int b = innerStart + s * innerRingsPerSeg + r + 1;
					int c = innerStart + (s + 1) * innerRingsPerSeg + r;
					int d = innerStart + (s + 1) * innerRingsPerSeg + r + 1;
					indices.AddRange([a, c, b, b, c, d]);
				}
			}
		}
	}

	#endregion
}
