/*
 * Extension methods on GameObject for creating children, searching and walking the transform
 * hierarchy, and placing objects on screen. The creation helpers copy the root's world position
 * and rotation to the new object and then parent it under the root. The deep walks use two orders:
 * childsDeep yields each subtree before its own node and leaves out the starting object, while
 * enumGameObjectsDeep, visitGameObjectsDeep and enumComponentsDeep yield a node before its
 * children. The upward checks recurse through transform.parent until they find a match or reach a
 * scene root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectExtensions
{
    public static T createChildWith<T>(this GameObject root, string name) where T : Component
    {
        // The child comes from createChild, so it already sits at the root's pose; the newly added
        // component is returned.
        GameObject o = root.createChild(name);
        return o.AddComponent<T>();
    }

    public static GameObject createChild(this GameObject root, string name)
    {
        GameObject o = new GameObject();
        // The pose is set in world space before parenting, and assigning transform.parent keeps
        // that world pose, so the child ends up at the root's origin and orientation.
        o.transform.position = root.transform.position;
        o.transform.rotation = root.transform.rotation;
        o.transform.parent = root.transform;
        o.name = name;
        return o;
    }

    public static GameObject loadAndInstanciateChild(this GameObject root, string name, string resourceName)
    {
        // Resources.Load returns null when no asset exists at that path, so the missing name is
        // reported here instead of failing later.
        UnityEngine.Object resource = Resources.Load(resourceName);
        if (resource == null)
        {
            throw new System.Exception("could not load: " + resourceName);
        }
        // The explicit cast throws if the loaded asset is not a GameObject.
        GameObject o = (GameObject)GameObject.Instantiate(resource);
        o.transform.position = root.transform.position;
        o.transform.rotation = root.transform.rotation;
        o.transform.parent = root.transform;
        o.name = name;
        return o;
    }

    // get screen position of the game object's origin
    public static Vector2 calculatePositionOnScreen(this GameObject o, Camera camera)
    {
        // WorldToScreenPoint measures y from the bottom of the screen, so y is flipped against
        // camera.GetScreenHeight(); if that returns 600 and pos.y is 100.4, y = Floor(499.6) =
        // 499.
        Vector3 pos = camera.WorldToScreenPoint(o.transform.position);
        return new Vector2(Mathf.Floor(pos.x), Mathf.Floor(camera.GetScreenHeight() - pos.y));
    }

    // center a specified on-screen rectangle on a 3d-object
    public static Rect calculateCenteredRectOnScreen(this GameObject o, float w, float h, Camera camera)
    {
        Vector2 orig = calculatePositionOnScreen(o, camera);
        // Example: origin (200,150), w 51, h 20 gives x = Floor(174.5) = 174, y = 140, and a 51x20
        // rect.
        float x = Mathf.Floor(orig.x - w / 2.0f);
        float y = Mathf.Floor(orig.y - h / 2.0f);
        return new Rect(x, y, Mathf.Floor(w), Mathf.Floor(h));
    }

    public static void resetLocalTransform(this GameObject o)
    {
        o.transform.localScale = Vector3.one;
        o.transform.localPosition = Vector3.zero;
        o.transform.localRotation = Quaternion.identity;
    }

    public static IEnumerable<GameObject> childs(this GameObject o)
    {
        // Only direct children are returned, one level deep; they are read lazily as the caller
        // iterates.
        int child_count = o.transform.childCount;
        for (int i = 0; i < child_count; i++)
        {
            yield return o.transform.GetChild(i).gameObject;
        }
    }

    public static IEnumerable<GameObject> childsDeep(this GameObject o)
    {
        int child_count = o.transform.childCount;
        for (int i = 0; i < child_count; i++)
        {
            GameObject child = o.transform.GetChild(i).gameObject;
            // Post-order: for A with child B with child C, childsDeep(A) yields C, then B, and
            // never A itself.
            foreach (GameObject deepChild in child.childsDeep())
			{
                yield return deepChild;
            }
            yield return child;
        }
    }

    public static T GetComponentInAllChildren<T>(this GameObject o) where T : Component
    {
        // The search follows childsDeep's order, so a deeper descendant is found before a
        // shallower one; o itself is not checked.
        foreach (GameObject child in o.childsDeep())
        {
            if (child.GetComponent<T>() != null)
            {
                return child.GetComponent<T>();
            }
        }
        return null;
    }

    public static void setActiveRecursivelyOnChilds(this GameObject o, bool active)
    {
        foreach (GameObject child in o.childs())
        {
            // SetActiveRecursively covers each child's whole subtree, but o's own active state is
            // left unchanged.
            child.SetActiveRecursively(active);
        }
    }

    public static string pathToString(this GameObject o)
    {
        if (o == null)
        {
            return string.Empty;
        }

        // A root "World" with child "Car" gives "/World/Car"; a null object gives an empty string.
        if (o.transform.parent == null)
        {
            return "/" + o.name;
        }
        else
        {
            return pathToString(o.transform.parent.gameObject) + "/" + o.name;
        }
    }

    public static bool hasParent(this GameObject o, GameObject parent)
    {
        // This returns true when o is parent itself, not only when parent is a strict ancestor.
        if (o == parent)
        {
            return true;
        }
        else if (o.transform.parent != null)
        {
            return o.transform.parent.gameObject.hasParent(parent);
        }
        else
        {
            return false;
        }
    }

    public static bool isChildOfParent(this GameObject child, GameObject parent)
    {
        // Same walk as hasParent: the object counts as its own parent, and the search stops at the
        // scene root.
        if (child == parent)
        {
            return true;
        }
        else if (child.transform.parent != null)
        {
            return child.transform.parent.gameObject.isChildOfParent(parent);
        }
        else
        {
            return false;
        }
    }

    public static GameObject findChildByNameDeep(this GameObject root, string name)
    {
        // Depth-first pre-order search that includes root; the first match in child order wins,
        // and the names must match exactly.
        if (root.name == name)
        {
            return root;
        }
        int child_count = root.transform.childCount;
        for (int i = 0; i < child_count; i++)
        {
            GameObject child = root.transform.GetChild(i).gameObject;
            GameObject res = findChildByNameDeep(child, name);
            if (res != null)
            {
                return res;
            }
        }
        return null;
    }

    public static GameObject findChildBySubstringInName(this GameObject root, string substring)
    {
        // Like findChildByNameDeep, but it matches any object whose name contains the substring.
        if (root.name.IndexOf(substring) != -1)
        {
            return root;
        }
        int child_count = root.transform.childCount;
        for (int i = 0; i < child_count; i++)
        {
            GameObject child = root.transform.GetChild(i).gameObject;
            GameObject res = findChildBySubstringInName(child, substring);
            if (res != null)
            {
                return res;
            }
        }
        return null;
    }

    public static void visitComponentsInDirectChildren<T>(this GameObject root, Action<T> callback) where T : Component
    {
        int child_count = root.transform.childCount;
        for (int i = 0; i < child_count; i++)
        {
            GameObject child = root.transform.GetChild(i).gameObject;
            T child_comp = child.GetComponent<T>();
            // Unity's bool conversion is false both for a missing component and for a destroyed
            // one.
            if (child_comp)
            {
                callback(child_comp);
            }
        }
    }

    public static IEnumerable<GameObject> enumGameObjectsDeep(this GameObject root)
    {

        // Pre-order: the root comes first, then each child's full subtree in child order.
        yield return root;
        int child_count = root.transform.childCount;
        for (int i = 0; i < child_count; i++)
        {
            GameObject child = root.transform.GetChild(i).gameObject;
            foreach (GameObject x in child.enumGameObjectsDeep())
            {
                yield return x;
            }
        }
    }

    public static IEnumerable<T> enumObjectsOfType<T>() where T : UnityEngine.Object
    {
        // FindObjectsOfType searches the whole scene rather than a hierarchy and returns only
        // active objects; each result is cast to T.
        UnityEngine.Object[] l = GameObject.FindObjectsOfType(typeof(T));

        foreach (UnityEngine.Object o in l)
        {
            yield return (T)o;
        }
    }

    public static IEnumerable<T> enumComponentsDeep<T>(this GameObject root) where T : Component
    {
        // A null root yields nothing instead of throwing.
        if (root != null)
        {
            T component = root.GetComponent<T>();
            if (component)
            {
                yield return component;
            }

            int child_count = root.transform.childCount;
            for (int i = 0; i < child_count; i++)
            {
                GameObject  child = root.transform.GetChild(i).gameObject;
                foreach (T x in child.enumComponentsDeep<T>())
                {
                    yield return x;
                }
            }
        }
    }

    public static void visitComponentsDeep<T>(this GameObject root, Action<T> callback) where T : Component
    {
        foreach(T x in root.enumComponentsDeep<T>())
        {
            callback(x);
        }
    }

    public static void visitGameObjectsDeep(this GameObject root, Action<GameObject> callback)
    {
        // Same pre-order as enumGameObjectsDeep, but it runs eagerly through recursion instead of
        // yielding.
        callback(root);
        int child_count = root.transform.childCount;
        for (int i = 0; i < child_count; i++)
        {
            GameObject child = root.transform.GetChild(i).gameObject;
            child.visitGameObjectsDeep(callback);
        }
    }

    public static void removeAllComponentsOfType<T>(this GameObject root) where T : Component
    {
        // GetComponentsInChildren includes root's own components; Destroy takes effect at the end
        // of the frame, not at once.
        T[] components = root.GetComponentsInChildren<T>();
        foreach (T c in components)
        {
            GameObject.Destroy(c);
        }
    }

    public static bool hasParentWithName(this GameObject child, string parentName)
    {
        // The object's own name counts as a match, just as in hasParent.
        if (child.name == parentName)
        {
            return true;
        }
        else if (child.transform.parent != null)
        {
			return child.transform.parent.gameObject.hasParentWithName(parentName);
        }
        else
        {
            return false;
        }
    }

    public static string printPathToRoot(this GameObject o)
    {
        if (o)
        {
            // Objects with empty names appear as "?", and segments are joined by "." with no
            // leading separator, so "World" with child "Car" gives "World.Car".
            string n = "?";
            if (o.name.Length > 0)
            {
                n = o.name;
            }
            if (o.transform.parent)
            {
                return printPathToRoot(o.transform.parent.gameObject) + "." + n;
            }
            else
            {
                return n;
            }
        }
        else
        {
            return string.Empty;
        }
    }

    public static Vector3 getAABBMeshCenter(this GameObject o)
    {
        MeshFilter filter = o.GetComponent<MeshFilter>();
        if (filter != null)
        {
            // The mesh bounds are in local space, so their center is transformed into world space.
            return o.transform.TransformPoint(filter.mesh.bounds.center);
        }
        throw new Exception("there is no mesh to calculate center");
    }

    /**
     * returns the game object's component. if it has no component of type T, it will be added
     */
    public static T ensureComponent<T>(this GameObject gameObject) where T : Component
    {
        T res = gameObject.GetComponent<T>();
        if (res == null)
        {
            res = gameObject.AddComponent<T>();
        }
        return res;
    }

    public static T findComponentDeep<T>(this GameObject gameObject) where T : Component
    {
        // This returns the first component in pre-order, so gameObject's own component wins over
        // any descendant's.
        foreach(T x in  gameObject.enumComponentsDeep<T>())
        {
            return x;
        }
        return null;
    }

    /**
     *  iterate upwards the hierarchy until we either encounter a Component of type T, or hit the root object
     */
    public static T findComponentUpwards<T>(this GameObject gameObject) where T : Component
    {
        if (gameObject == null)
        {
            return null;
        }
        // The object itself is checked before any ancestor.
        T res = gameObject.GetComponent<T>();
        if (res != null)
        {
            return res;
        }
        Transform parent = gameObject.transform.parent;
        if (parent != null && parent.gameObject != null)
        {
            return findComponentUpwards<T>(parent.gameObject);
        }
        return null;
    }

    /**
     *  enumerates all Components of the GameObject that are of type T. Works on interfaces as well.
     */
    public static IEnumerable<T> GetComponentsOfType<T>(this GameObject self) where T : class
    {
        Type t = typeof(T);
        // GetComponents(Type) accepts interface types, which is why T is limited to class and not
        // to Component.
        Component[] comps = self.GetComponents(t);
        foreach (var comp in comps)
        {
            yield return comp as T;
        }
    }
}
