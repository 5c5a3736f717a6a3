// Stand-in for TrackBuildR, the tool that builds the game's tracks: a small working replacement that reads a track's
// points from the game's plain XML (<track><point x="" y="" z=""/>...</track>) and computes positions and
// directions along them. Building the meshes and colliders is the renderer's and the physics engine's: not rebuilt.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public class TrackBuildR : MonoBehaviour
{
    public TrackBuildRTrack track = new TrackBuildRTrack();

    public void FromXML(string filePath, string xml)
    {
        track.points = XElement.Parse(xml).Elements("point").Select(p => new TrackBuildRPoint
        {
            position = new Vector3(Number(p, "x"), Number(p, "y"), Number(p, "z"))
        }).ToArray();
    }

    static float Number(XElement point, string name) => float.Parse(point.Attribute(name).Value, CultureInfo.InvariantCulture);

    public void Clear() => track.points = new TrackBuildRPoint[0];

    /// <summary>Places the points in the world at the track object's position and measures the track.</summary>
    public void ForceFullRecalculation()
    {
        track.trackLength = 0;
        for (int i = 0; i < track.points.Length; i++)
        {
            track.points[i].worldPosition = transform.position + track.points[i].position;
            if (i > 0)
                track.trackLength += track.SegmentLength(i - 1);
        }
    }
}

[Serializable]
public class TrackBuildRTrack
{
    public TrackBuildRPoint[] points = new TrackBuildRPoint[0];
    public bool includeColliderRoof = true;
    public float trackColliderWallHeight = 5;
    public float trackLength;

    internal float SegmentLength(int i) => Vector3.Distance(points[i].position, points[i + 1].position);

    /// <summary>The segment that lies at t (0 at the first point, 1 at the last, by length) and how far along it t is.</summary>
    int Segment(float t, out float along)
    {
        float distance = Math.Clamp(t, 0, 1) * trackLength;
        int i = 0;
        for (; i < points.Length - 2 && distance > SegmentLength(i); i++)
            distance -= SegmentLength(i);
        along = SegmentLength(i) > 0 ? Math.Min(distance / SegmentLength(i), 1) : 0;
        return i;
    }

    /// <summary>The point at t, relative to the track's object.</summary>
    public Vector3 GetTrackPosition(float t)
    {
        int i = Segment(t, out float along);
        return points[i].position + (points[i + 1].position - points[i].position) * along;
    }

    public Vector3 GetTrackDirection(float t)
    {
        int i = Segment(t, out _);
        return (points[i + 1].position - points[i].position).normalized;
    }

    /// <summary>The t of the track's point nearest to a position in the world.</summary>
    public float GetNearestPoint(Vector3 fromPosition)
    {
        float nearest = float.MaxValue, nearestT = 0, walked = 0;
        for (int i = 0; i + 1 < points.Length; i++)
        {
            Vector3 start = points[i].worldPosition, segment = points[i + 1].worldPosition - start;
            float length = segment.magnitude;
            float along = length > 0 ? Math.Clamp(Vector3.Dot(fromPosition - start, segment) / (length * length), 0, 1) : 0;
            float distance = Vector3.Distance(fromPosition, start + segment * along);
            if (distance < nearest)
            {
                nearest = distance;
                nearestT = (walked + along * length) / trackLength;
            }
            walked += length;
        }
        return nearestT;
    }
}

[Serializable]
public class TrackBuildRPoint
{
    public Vector3 position;
    public Vector3 worldPosition;
    public float boundaryHeight = 1;
}
