/*
 * Drives a skinned model whose bones and vertex morphs are evaluated in shaders, and it runs in
 * edit mode as well as play mode. Each Update first packs the nonzero vertex morph weights into a
 * vector buffer, then solves IK chains, applies inherited transforms, and reads every buffered
 * bone's model-space position and rotation. The results are uploaded to every material as shader
 * vector arrays. Morph weights and IK on/off switches are stored in the local x position of helper
 * transforms, so they can be animated like ordinary transforms.
 */
using UnityEngine;

namespace QuavoTo
{
	[ExecuteInEditMode]
	public class MMDModel : MonoBehaviour {

		[System.Serializable]
		internal class BoneData {
			public string name;
			public int parent;
			public Vector3 offset;
			public Transform transform;
			/// <summary>
			/// A negative index means the bone is not written into m_bonePos and m_boneRot.
			/// </summary>
			public int bufferIdx = -1;
		}

		[System.Serializable]
		public class Morph {
			public Transform source;
			public string name { get { return source.name; } }
			/// <summary>
			/// The weight lives in source.localPosition.x; the setter assigns a Vector2, so y and z
			/// become 0.
			/// </summary>
			public float value {
				get { return source.localPosition.x; }
				set { source.localPosition = new Vector2(value, 0); }
			}
		}

		[System.Serializable]
		internal class VertexMorph : Morph {
			/// <summary>
			/// Sent to the shader as the y of this morph's slot in m_vmorphBuf.
			/// </summary>
			public float offset;
		}

		[System.Serializable]
		internal class GroupMorph : Morph {
		}

		[System.Serializable]
		internal class UVMorph : Morph {
		}

		[System.Serializable]
		internal class MatMorph : Morph {
		}

		[System.Serializable]
		internal class BoneMorph : Morph {
		}

		[System.Serializable]
		internal class ikLink {
			public Transform target;
			public enum LimitMode { No, X, XYZ };
			public LimitMode limitMode;
			public Vector3 limitFrom;
			public Vector3 limitTo;
		}

		[System.Serializable]
		internal class IK {
			public Transform target;
			public Transform eff;
			public int iterations;
			public float fact;
			public ikLink[] links;
			public Transform anim;
			/// <summary>
			/// The chain is on while the anim transform's x stays below 0.5, so the default of 0
			/// means active.
			/// </summary>
			public bool active { get { return anim.localPosition.x < 0.5f; } }
		}

		[System.Serializable]
		internal class InheritTransform {
			public Transform src;
			public Transform dst;
			public bool pos;
			public bool rot;
			/// <summary>
			/// Position is scaled by k, and rotation is slerped unclamped from identity, so k = 0.5
			/// gives half the source rotation and k = 2 gives double.
			/// </summary>
			public float k;
		}

		[SerializeField] internal BoneData[] m_bones;
		/// <summary>
		/// Indexed by BoneData.bufferIdx, so the array must be longer than the largest index in
		/// use.
		/// </summary>
		[SerializeField] internal Vector4[] m_bonePos;
		[SerializeField] internal Vector4[] m_boneRot;
		[SerializeField] internal Material[] m_materials;
		[SerializeField] internal Morph[] m_morphs;
		[SerializeField] internal Vector4[] m_vmorphBuf;
		/// <summary>
		/// Only x is set, and it holds the number of filled morph slots.
		/// </summary>
		[SerializeField] internal Vector4 m_vmorphCount;
		[SerializeField] internal IK[] m_iks;
		[SerializeField] internal InheritTransform[] m_inheritTransforms;
		public bool showBones = true;

		public Morph[] Morphs { get { return m_morphs; } }

		MMDModel() {
		}

		public Vector3 pos {
			get { return transform.localPosition; }
			set { transform.localPosition = value; }
		}
		public Quaternion rot {
			get { return transform.localRotation; }
			set { transform.localRotation = value; }
		}

		void UpdateBoneBuffer() {
			if (m_materials == null)
				return;
			// Multiplying by this inverse turns a bone's world rotation into one relative to the
			// model root.
			Quaternion world_irot = Quaternion.Inverse(transform.rotation);
			UpdateIK();
			// Runs after UpdateIK, so targets inherit the solved rotations; m_inheritTransforms
			// and m_bones are iterated without null checks.
			foreach (InheritTransform it in m_inheritTransforms) {
				if (it.pos)
					it.dst.localPosition = it.src.localPosition * it.k;
				if (it.rot)
					it.dst.localRotation = Quaternion.SlerpUnclamped(Quaternion.identity, it.src.localRotation, it.k);
			}
			foreach(BoneData b in m_bones) {
				if (b.bufferIdx < 0)
					continue;
				Vector3 pos = transform.InverseTransformPoint(b.transform.position);
				Quaternion rot = world_irot * b.transform.rotation;
				// For example, a bone at (0,1,0) with offset (0,0.1,0) and no rotation is written
				// as (0,1.1,0).
				m_bonePos[b.bufferIdx] = pos + rot * b.offset;
				m_boneRot[b.bufferIdx] = new Vector4(rot.x, rot.y, rot.z, rot.w);
			}
			foreach (Material mat in m_materials) {
				mat.SetVectorArray("_BonePos", m_bonePos);
				mat.SetVectorArray("_BoneRot", m_boneRot);
			}
		}

		void UpdateMorphs() {
			if (m_morphs == null)
				return;
			int cnt = 0;
			foreach (Morph morph in m_morphs) {
				VertexMorph vm = morph as VertexMorph;
				// Weights below 0.001 take no slot, and morphs beyond the buffer length are
				// dropped; weights 0.5, 0, 0.8 fill slots 0 and 1 and give a count of 2, while
				// older slots past the count keep their old values.
				if (vm!=null && cnt < m_vmorphBuf.Length) {
					if (vm.value < 0.001f)
						continue;
					m_vmorphBuf[cnt].x = vm.value;
					m_vmorphBuf[cnt].y = vm.offset;
					cnt++;
				}
			}
			m_vmorphCount.x = cnt;
			foreach (Material mat in m_materials) {
				mat.SetVectorArray("_VMorphs", m_vmorphBuf);
				mat.SetVector("_VMorphsCount", m_vmorphCount);
			}
		}

		// http://wiki.secondlife.com/wiki/Mesh/IK_Joint_Handling_2
		void UpdateIK() {
			if (m_iks == null)
				return;
			foreach (IK ik in m_iks) {
				if (!ik.active)
					continue;
				Vector3 iktargpos = ik.target.position;
				// Each pass rotates every link in turn so the effector direction seen from that
				// link swings toward the target direction.
				for (int n = 0; n < ik.iterations; n++) {
					foreach (ikLink link in ik.links) {
						Vector3 linkpos = link.target.position;
						Vector3 lio = Normalize(iktargpos - linkpos);
						Vector3 cio = Normalize(ik.eff.position - linkpos);
						Vector3 cross = cio - lio;
						// The directions already agree, and setting n to iterations also ends the
						// outer loop for this chain.
						if (cross.sqrMagnitude < 1e-7f) {
							n = ik.iterations;
							break;
						}
						float cos = Mathf.Clamp(Vector3.Dot(cio, lio), -1, 1);
						// The step grows with the pass number; with fact 0.1, pass 0 allows at
						// most 0.4 rad and pass 1 allows 0.8 rad.
						float angle = Mathf.Min(Mathf.Acos(cos), ik.fact * (n + 1) * 4);
						// The axis is converted to the link's local space because the rotation is
						// applied by multiplying localRotation.
						Vector3 rotaxis = Normalize(link.target.InverseTransformDirection(Vector3.Cross(cio, lio)));

						Quaternion r;
						// In X mode, the sign of the axis's x picks the turn direction, an X angle
						// is recovered from the combined quaternion and limited, and the result is
						// rebuilt as a pure X rotation, which drops any other axes.
						if (link.limitMode == ikLink.LimitMode.X) {
							if (rotaxis.x < 0)
								angle = -angle;
							r = link.target.localRotation * QuaternionX(angle);
							float halfv = Mathf.Atan2(r.w * r.x + r.y * r.z, 0.5f - r.x * r.x - r.z * r.z);
							halfv = RestrictAngle(halfv, link.limitFrom.x, link.limitTo.x);
							r = QuaternionX(halfv);
						} else {
							r = link.target.localRotation * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, rotaxis);
						}
						link.target.localRotation = r;
					}
				}
			}
		}
		static Vector3 Normalize(Vector3 v) {
			float m = v.magnitude;
			// Near-zero vectors become (1,0,0) so later Acos and Cross calls never see NaN.
			return m < 1e-6f ? new Vector3(1, 0, 0) : v * (1.0f / m);
		}
		Quaternion QuaternionX(float angle) { // x-axis quaternion
			angle *= 0.5f;
			return new Quaternion(Mathf.Sin(angle), 0.0f, 0.0f, Mathf.Cos(angle));
		}
		/// <summary>
		/// Overshoot is mirrored back inside the range, or clamped if mirroring would leave it:
		/// with from 0 and to 1, a = -0.3 gives 0.3, a = -1.5 gives 0, and a = 1.2 gives 0.8.
		/// </summary>
		float RestrictAngle(float a, float from, float to) {
			if (a < from) {
				float v = 2 * from - a;
				a = v <= to ? v : from;
			}
			if (a > to) {
				float v = 2 * to - a;
				a = v >= from ? v : to;
			}
			return a;
		}

		/// <summary>
		/// Sets only the first morph whose name matches and returns false when none does.
		/// </summary>
		public bool SetMorph(string name, float value) {
			if (m_morphs == null || string.IsNullOrEmpty(name))
				return false;
			foreach(Morph m in m_morphs) {
				if (m.name==name) {
					m.value = value;
					return true;
				}
			}
			return false;
		}

		// Use this for initialization
		void Start() {
		}

		// Update is called once per frame
		void Update() {
			// Morphs are packed before the bone buffer; UpdateBoneBuffer returns early when
			// m_materials is null.
			UpdateMorphs();
			UpdateBoneBuffer();
		}
	}

}
