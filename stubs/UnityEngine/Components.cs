// Stand-in of the Unity engine and its packages (AI, scenes, UI, TextMeshPro, Cinemachine), not Unity itself:
// the components the game's scripts use, each doing the plain work behind the calls they make.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        // Stand-in only: what the look-at calls asked for last, as the head would show it.
        public float lookAtWeight { get; private set; }
        public Vector3 lookAtPosition { get; private set; }

        public void SetLookAtWeight(float weight) => lookAtWeight = weight;
        public void SetLookAtPosition(Vector3 position) => lookAtPosition = position;
    }

    // A silent placeholder: only its length.
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        private bool playing;
        private float startTime;

        public bool isPlaying => playing && (loop || Time.time < startTime + clip.length);

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop() => playing = false;
    }

    public class Light : Behaviour { }
}

namespace UnityEngine.AI
{
    // Walks its object in a straight line to the destination (there is no navmesh), and stops exactly on it.
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool isStopped;
        public bool updateRotation = true;
        private Vector3? destination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        private void Update()
        {
            if (isStopped || destination == null) return;
            Vector3 way = destination.Value - transform.position;
            way.y = 0;
            if (updateRotation && way.magnitude > 1e-5f) transform.rotation = Quaternion.LookRotation(way);
            transform.position = Vector3.MoveTowards(transform.position, destination.Value, speed * Time.deltaTime);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Stand-in only: the index of the scene asked for, null while the first scene runs.
        public static int? loadedScene { get; internal set; }

        public static void LoadScene(int sceneBuildIndex)
        {
            PlayerLoop.Clear();
            loadedScene = sceneBuildIndex;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = new(1, 1, 1, 1);
        public float fillAmount = 1f;
    }
}

namespace UnityEngine.Rendering
{
    // The scripts name this namespace and use nothing of it.
    internal class Placeholder { }
}

namespace TMPro
{
    // Renders its text as one console line, its object's name first, each time it is set to something not empty.
    public class TMP_Text : UnityEngine.Behaviour
    {
        [UnityEngine.SerializeField] protected string m_text = string.Empty;
        public UnityEngine.Color color = new(1, 1, 1, 1);

        public string text
        {
            get => m_text;
            set
            {
                m_text = value;
                if (!string.IsNullOrEmpty(value)) Console.WriteLine($"{gameObject.name}: {value}");
            }
        }
    }
}

namespace Unity.Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineCamera : UnityEngine.Behaviour
    {
        public LensSettings Lens = new() { FieldOfView = 60f };
    }
}
