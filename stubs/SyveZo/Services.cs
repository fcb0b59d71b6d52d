// Replaces the ScriptGraph framework's services, extensions and data structures, written from their callers.
using System;
using System.Collections.Generic;
using SyveZo.Services;
using UnityEngine;

namespace SyveZo.Services
{
    /// <summary>
    /// The graph's random numbers; the same seed gives the same sequence.
    /// </summary>
    public sealed class Rng
    {
        private readonly System.Random random;

        public Rng(int seed)
        {
            random = new System.Random(seed);
        }

        public int Next(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }
}

namespace SyveZo.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Fisher-Yates shuffle in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Rng rng)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rng.Next(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }

    public static class ColorExtensions
    {
        public static bool IsEqualTo(this Color32 color, Color32 other)
        {
            return color.r == other.r && color.g == other.g && color.b == other.b && color.a == other.a;
        }
    }
}

namespace SyveZo.DataStructures
{
    [Serializable]
    public struct Pair<T> : IEquatable<Pair<T>>
    {
        public Pair(T first, T second)
        {
            First = first;
            Second = second;
        }

        public T First { get; }
        public T Second { get; }

        public bool Equals(Pair<T> other) => EqualityComparer<T>.Default.Equals(First, other.First) && EqualityComparer<T>.Default.Equals(Second, other.Second);
        public override bool Equals(object obj) => obj is Pair<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(First, Second);
        public override string ToString() => "(" + First + ", " + Second + ")";
    }
}
