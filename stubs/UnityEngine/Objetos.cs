// Stand-in for the Unity engine (not Unity): the scene graph the game builds in code. Objects,
// components and transforms do their plain work; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destruido;
        private string nombre = "";

        public virtual string name { get { return nombre; } set { nombre = value; } }
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object o) { Destroy(o, 0f); }

        // Como en el motor: se destruye al final del cuadro (o pasados t segundos).
        public static void Destroy(Object o, float t)
        {
            if ((object)o != null) Motor.Destruir(o, t);
        }

        public static void DestroyImmediate(Object o)
        {
            if ((object)o != null && !o.destruido) o.Deshacer();
        }

        internal virtual void Deshacer() { destruido = true; }

        // Regla del motor: un objeto destruido es igual a null.
        public static bool operator ==(Object a, Object b)
        {
            bool sinA = (object)a == null || a.destruido;
            bool sinB = (object)b == null || b.destruido;
            if (sinA || sinB) return sinA && sinB;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object otro ? this == otro : o == null && destruido; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Componentes = new List<Component>();
        private bool activo = true;

        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public bool activeSelf { get { return activo; } }
        public bool activeInHierarchy { get { return activo && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Componentes.Add(transform);
            Motor.Objetos.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type tipo)
        {
            var c = (Component)Activator.CreateInstance(tipo, true);
            c.gameObject = this;
            Componentes.Add(c);
            // Only an Update method is hooked up here; Unity would also call Awake and OnEnable at
            // once and Start before the next Update, and none of these run in this stub.
            c.AlAgregar();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in Componentes) if (c is T t && !c.destruido) return t;
            return default(T);
        }

        // Como en el motor: el propio objeto y luego sus hijos, solo los activos.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            T propio = GetComponent<T>();
            if (propio != null) return propio;
            foreach (Transform h in transform.Hijos)
            {
                T t = h.gameObject.GetComponentInChildren<T>();
                if (t != null) return t;
            }
            return default(T);
        }

        /// <summary>
        /// Only the flag changes, with no OnEnable or OnDisable, unlike Unity; the object's
        /// coroutines are not stopped at once but are dropped by Motor on the next frame.
        /// </summary>
        public void SetActive(bool value) { activo = value; }

        internal override void Deshacer()
        {
            // No OnDestroy or OnDisable is called on the components being marked, unlike Unity.
            destruido = true;
            foreach (Transform h in transform.Hijos.ToArray()) h.gameObject.Deshacer();
            foreach (Component c in Componentes) c.destruido = true;
            if (transform.parent != null) transform.parent.Hijos.Remove(transform);
            Motor.Objetos.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

        internal virtual void AlAgregar() { }

        internal override void Deshacer()
        {
            destruido = true;
            gameObject.Componentes.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Hijos = new List<Transform>();
        private Transform padre;

        public Transform parent { get { return padre; } }
        public int childCount { get { return Hijos.Count; } }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            // worldPositionStays is ignored because this Transform keeps no world pose; Unity with
            // true rewrites the local values to keep that pose.
            if (padre != null) padre.Hijos.Remove(this);
            padre = p;
            if (p != null) p.Hijos.Add(this);
        }

        public Transform GetChild(int index) { return Hijos[index]; }

        // Busca entre los hijos directos, activos o no.
        public Transform Find(string n)
        {
            // Only an exact name among direct children matches; Unity also follows a path such as
            // "a/b" down the hierarchy, which gives null here.
            foreach (Transform h in Hijos) if (h.name == n) return h;
            return null;
        }

        public void SetAsLastSibling()
        {
            if (padre == null) return;
            padre.Hijos.Remove(this);
            padre.Hijos.Add(this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localEulerAngles = new Vector3(localEulerAngles.x + xAngle, localEulerAngles.y + yAngle, localEulerAngles.z + zAngle);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // Los bordes se derivan de la posición, el tamaño y el pivote.
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 cambio = value - offsetMin;
                sizeDelta -= cambio;
                anchoredPosition += Vector2.Scale(cambio, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 cambio = value - offsetMax;
                sizeDelta += cambio;
                anchoredPosition += Vector2.Scale(cambio, pivot);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<Type, MethodInfo> actualizar = new Dictionary<Type, MethodInfo>();

        internal override void AlAgregar()
        {
            MethodInfo m;
            if (!actualizar.TryGetValue(GetType(), out m))
            {
                m = GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                actualizar[GetType()] = m;
            }
            if (m != null) Motor.ConUpdate.Add(new KeyValuePair<MonoBehaviour, Action>(this, (Action)Delegate.CreateDelegate(typeof(Action), this, m)));
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var r = new Coroutine { Dueño = this };
            r.Pila.Push(routine);
            // The routine starts even on an inactive GameObject, unlike Unity, which refuses with
            // an error; here its first step runs and Motor drops it on the next frame.
            Motor.Avanzar(r);
            if (r.Pila.Count > 0) Motor.Rutinas.Add(r);
            return r;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour Dueño;
        internal readonly Stack<IEnumerator> Pila = new Stack<IEnumerator>();
        internal int Cuadro;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float fin;
        public WaitForSecondsRealtime(float time) { fin = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < fin; } }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; private set; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }
}
