// Stand-in for the Unity engine (UnityEngine): Object, the base of everything the engine owns. A
// destroyed object equals null and tests false; Instantiate, Destroy and FindObjectsOfType live here.
namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool destroyed;

        /// <summary>A component's name is its GameObject's name.</summary>
        public string name
        {
            get => this is Component c ? c.gameObject.name : _name;
            set
            {
                if (this is Component c)
                    c.gameObject.name = value;
                else
                    _name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        private static bool Alive(Object o) => !(o is null) && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!Alive(a) && !Alive(b));

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Copies original's whole GameObject hierarchy into the scene (see Cloner).</summary>
        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original);

        /// <summary>Deferred to the end of the frame, like Unity.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        /// <summary>Objects and components on active scene objects, classes or interfaces.</summary>
        public static T[] FindObjectsOfType<T>() => Engine.Find<T>(true);
    }
}
