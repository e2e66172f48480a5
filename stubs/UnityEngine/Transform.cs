// Stand-in for the Unity engine: the Transform hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized]
		internal readonly List<Transform> children = new List<Transform>();
		[NonSerialized]
		private Transform parentTransform;
		private Vector3 localPos = Vector3.zero;
		private Quaternion localRot = Quaternion.identity;
		private Vector3 localScl = Vector3.one;

		internal Transform()
		{
		}

		public Vector3 localPosition { get { return this.localPos; } set { this.localPos = value; } }
		public Quaternion localRotation { get { return this.localRot; } set { this.localRot = value; } }
		public Vector3 localScale { get { return this.localScl; } set { this.localScl = value; } }
		public Vector3 localEulerAngles { get { return this.localRot.eulerAngles; } set { this.localRot = Quaternion.Euler(value); } }
		public Vector3 eulerAngles { get { return this.rotation.eulerAngles; } set { this.rotation = Quaternion.Euler(value); } }
		public Vector3 right { get { return this.rotation * Vector3.right; } set { this.rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return this.rotation * Vector3.up; } set { this.rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return this.rotation * Vector3.forward; } set { this.rotation = Quaternion.LookRotation(value); } }
		public Transform parent { get { return this.parentTransform; } set { this.SetParent(value); } }
		public int childCount { get { return this.children.Count; } }

		public Vector3 position
		{
			get { return this.parentTransform == null ? this.localPos : this.parentTransform.localToWorldMatrix.MultiplyPoint(this.localPos); }
			set { this.localPos = this.parentTransform == null ? value : this.parentTransform.worldToLocalMatrix.MultiplyPoint(value); }
		}

		public Quaternion rotation
		{
			get { return this.parentTransform == null ? this.localRot : Quaternion.Mul(this.parentTransform.rotation, this.localRot); }
			set { this.localRot = this.parentTransform == null ? value : Quaternion.Mul(Quaternion.Inverse(this.parentTransform.rotation), value); }
		}

		public Vector3 lossyScale
		{
			get { return this.parentTransform == null ? this.localScl : Vector3.Scale(this.parentTransform.lossyScale, this.localScl); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(this.localPos, this.localRot, this.localScl);
				return this.parentTransform == null ? local : this.parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return this.localToWorldMatrix.Inverse(); }
		}

		public Transform GetChild(int index)
		{
			return this.children[index];
		}

		public Transform FindChild(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				current = current.children.Find(child => child.name == part);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		public void SetParent(Transform parent)
		{
			Vector3 worldPosition = this.position;
			Quaternion worldRotation = this.rotation;
			Vector3 worldScale = this.lossyScale;
			this.Attach(parent);
			this.position = worldPosition;
			this.rotation = worldRotation;
			Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
			this.localScl = new Vector3(Transform.Divide(worldScale.x, parentScale.x), Transform.Divide(worldScale.y, parentScale.y), Transform.Divide(worldScale.z, parentScale.z));
			PlayerLoop.Refresh(this.go);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return this.localToWorldMatrix.MultiplyPoint(position);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return this.worldToLocalMatrix.MultiplyPoint(position);
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(this.rotation) * direction;
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			this.localRot = Quaternion.Mul(this.localRot, Quaternion.AngleAxis(angle, axis));
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion turn = Quaternion.AngleAxis(angle, axis);
			this.position = point + turn * (this.position - point);
			this.rotation = Quaternion.Mul(turn, this.rotation);
		}

		public IEnumerator GetEnumerator()
		{
			return this.children.ToArray().GetEnumerator();
		}

		internal void Attach(Transform parent)
		{
			for (Transform t = parent; t != null; t = t.parentTransform)
			{
				if (t == this)
				{
					return;
				}
			}
			if (this.parentTransform != null)
			{
				this.parentTransform.children.Remove(this);
			}
			this.parentTransform = parent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? a : a / b;
		}
	}
}
