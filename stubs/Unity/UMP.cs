// Stand-in for the media player asset's component (a renderer): nothing plays here.
using System;
using UnityEngine;

namespace UMP
{
    public class UniversalMediaPlayer : MonoBehaviour
    {
        public void Stop() => Console.WriteLine("player: stopped");
    }
}
