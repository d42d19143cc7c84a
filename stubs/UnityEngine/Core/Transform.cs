// Stand-in for UnityEngine (core module): Transform with a real hierarchy and local/world pose; RectTransform with rect.
using System;
using System.Collections;
using System.Collections.Generic;
using Stubs;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTr;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] internal Vector3 localPos = Vector3.zero;
        [NonSerialized] internal Quaternion localRot = Quaternion.identity;
        [NonSerialized] internal Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTr == null ? localPos : parentTr.TransformPoint(localPos);
            set => localPos = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTr == null ? localRot : parentTr.rotation * localRot;
            set => localRot = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.rotation = rotation; this.position = position; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTr == null ? v : parentTr.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTr != null) p = parentTr.InverseTransformPoint(p);
            return Vector3.Scale(Inv(localScl), Quaternion.Inverse(localRot) * (p - localPos));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v)
        {
            var w = localRot * Vector3.Scale(localScl, v);
            return parentTr == null ? w : parentTr.TransformVector(w);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (parentTr != null) v = parentTr.InverseTransformVector(v);
            return Vector3.Scale(Inv(localScl), Quaternion.Inverse(localRot) * v);
        }
        static Vector3 Inv(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

        public void Rotate(Vector3 eulers) => localRot = localRot * Quaternion.Euler(eulers);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
        public void LookAt(Transform target) { if (target != null) LookAt(target.position); }
        public void LookAt(Vector3 worldPosition)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public Transform parent { get => parentTr; set => SetParent(value, true); }
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTr) return;
            for (var a = p; a != null; a = a.parentTr) if (a == this) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool wasLive = go.InScene && go.activeInHierarchy;
            parentTr?.children.Remove(this);
            parentTr = p;
            if (p != null) { p.children.Add(this); if (p.go.sceneData != go.sceneData) Engine.SetSceneTree(this, p.go.sceneData); }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                localScl = p == null ? ws : Vector3.Scale(ws, Inv(p.lossyScale));
            }
            if (wasLive != (go.InScene && go.activeInHierarchy)) Engine.Refresh(go);
        }
        internal RectTransform BecomeRect()
        {
            var r = new RectTransform { go = go, parentTr = parentTr, localPos = localPos, localRot = localRot, localScl = localScl };
            r.children.AddRange(children);
            foreach (var c in children) c.parentTr = r;
            if (parentTr != null) parentTr.children[parentTr.children.IndexOf(this)] = r;
            go.components[go.components.IndexOf(this)] = r;
            go.tr = r;
            destroyed = true;
            return r;
        }

        public Transform root { get { var t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An index outside the children makes Unity throw UnityException ("Transform child out of
        /// bounds"). Here the list's ArgumentOutOfRangeException is thrown instead.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        List<Transform> Siblings => parentTr != null ? parentTr.children : Engine.Roots(go.sceneData);
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentTr == null) { Engine.SetRootIndex(this, index); return; }
            parentTr.children.Remove(this);
            parentTr.children.Insert(Math.Clamp(index, 0, parentTr.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal void Collect<T>(List<T> into, bool includeInactive, bool first)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (c is T t && !c.destroyed) { into.Add(t); if (first) return; }
            foreach (var ch in children) { ch.Collect(into, includeInactive, first); if (first && into.Count > 0) return; }
        }
        internal T FindInChildren<T>(bool includeInactive)
        {
            var l = new List<T>(1); Collect(l, includeInactive, true); return l.Count > 0 ? l[0] : default;
        }
        internal T[] FindAllInChildren<T>(bool includeInactive)
        {
            var l = new List<T>(); Collect(l, includeInactive, false); return l.ToArray();
        }
        internal T FindInParent<T>()
        {
            for (var t = this; t != null; t = t.parentTr)
                if (t.go.activeInHierarchy)
                    foreach (var c in t.go.components) if (c is T r && !c.destroyed) return r;
            return default;
        }
    }

    public sealed class RectTransform : Transform
    {
        [NonSerialized] internal Vector2 size = new Vector2(100, 100);

        public Vector2 sizeDelta { get => size; set => size = value; }
        // Anchors and pivot stay at the centre (nothing sets them): the rect is centred on the pivot, and the
        // anchor point is the parent rect's centre, the parent's local origin.
        public Rect rect => new Rect(-0.5f * size.x, -0.5f * size.y, size.x, size.y);
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPos.x, localPos.y);
            set => localPos = new Vector3(value.x, value.y, localPos.z);
        }
    }
}
