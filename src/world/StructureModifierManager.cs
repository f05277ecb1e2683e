/*
 * Shows marker objects above structures whose range, health or weapon speed is changed by modifier
 * structures, driven by WorldDispatcher events. When a modifier is selected, starts moving or
 * changes position, every other non-modifier entry is checked again, with the modifier's id passed
 * to the StructureModifiers queries. When a plain structure does the same, only that structure is
 * checked. Markers are created when a bonus appears and destroyed when it goes away, on deselect
 * or when a move ends; each change lays out that object's markers again. The constructor
 * subscribes the handlers, so dispose must be called to unsubscribe them.
 */
using System;
using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;

namespace world {
	public class StructureModifierManager {
		const int MAX_MODIFIERS = 3;

		/// <summary>
		/// One dictionary per marker type, keyed by object id: index 0 is health, 1 is range and 2
		/// is weapon speed, as updateNode passes them.
		/// </summary>
		Dictionary<int, GameObject>[] m_markers;

		/// <summary>
		/// Holds the modifier id only while updateModifier iterates, and is 0 otherwise; onEntry
		/// skips the entry with this id, and updateNode passes it to every StructureModifiers
		/// query.
		/// </summary>
		int				m_id;

		public StructureModifierManager() {
			WorldDispatcher.instance.OnObjectPositionUpdated += onObjectPositionUpdated;
			WorldDispatcher.instance.OnObjectMoved += onObjectMoved;
			WorldDispatcher.instance.OnObjectStartMove += onObjectStartMove;
			WorldDispatcher.instance.OnObjectSelected += onObjectSelected;

			m_id = 0;
			m_markers = new Dictionary<int, GameObject>[3] { 
				new Dictionary<int, GameObject>(),
				new Dictionary<int, GameObject>(),
				new Dictionary<int, GameObject>()
			};
		}

		public void dispose() {
			WorldDispatcher.instance.OnObjectPositionUpdated -= onObjectPositionUpdated;
			WorldDispatcher.instance.OnObjectMoved -= onObjectMoved;
			WorldDispatcher.instance.OnObjectStartMove -= onObjectStartMove;
			WorldDispatcher.instance.OnObjectSelected -= onObjectSelected;

			for (int i = 0; i < MAX_MODIFIERS; ++i) {
				m_markers[i].Clear();
			}
			m_markers = null;
		}

		public void update(float time) {
		}

		/// <summary>
		/// A marker is created only if none exists for this id and type, so repeated events add no
		/// duplicates. It sits at the rendered height plus the template's UIOffset. Every add or
		/// remove is followed by updatePositions, so the remaining markers close up.
		/// </summary>
		void updateMarker(int id, int type, GameObject obj, Transform pristine, ObjectTemplate template, bool active) {
			if (active) {
				if (!m_markers[type].ContainsKey(id)) {
					float height = UnityUtils.renderHeight(obj);
					height += template.UIOffset;

					m_markers[type][id] = units.UnitFactory.CreateStructureModifierMarker(pristine.gameObject,  new Vector3(0.0f, height, 0.0f), type);
					updatePositions(id);
				}
			} else {
				if (m_markers[type].ContainsKey(id)) {
					UnityEngine.Object.Destroy(m_markers[type][id]);
					m_markers[type].Remove(id);
					updatePositions(id);
				}
			}
		}

		void onEntry(int id, Engine.ObjectManager.Entry entry) {
			if (id != m_id) {
				StoredDataModule storedData = entry.obj.GetComponent<StoredDataModule>();
				if (storedData != null) {
					ObjectTemplate template = storedData.getTemplate();
					if (!StructureModifiers.isModifier(template)) {
						updateNode(id, template, entry);
					}
				}
			}
		}

		void onObjectSelected(int id, object data) {
			// The event data must be a boxed bool, or the cast throws.
			bool selecting = (bool)data;

			if (selecting) {
				onObjectPositionUpdated(id, Vector3.zero, Vector3.zero, false);
			} else {
				// A missing entry or template counts as a modifier, so deselecting it clears every
				// marker.
				bool modifier = true;
				Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(id);
				if (entry != null) {
					StoredDataModule storedData = entry.obj.GetComponent<StoredDataModule>();
					if (storedData != null) {
						ObjectTemplate template = storedData.getTemplate();
						modifier = StructureModifiers.isModifier(template);
					}
				}
				if (modifier) {
					clearAllMarkers();
				} else {
					clearAllMarkers(id);
				}
			}
		}

		void onObjectStartMove(int id) {
			onObjectPositionUpdated(id, Vector3.zero, Vector3.zero, false);
		}

		/// <summary>
		/// from, to and placed are ignored; only the object's template decides which path runs.
		/// </summary>
		void onObjectPositionUpdated(int id, Vector3 from, Vector3 to, bool placed) {
			Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(id);
			if (entry != null) {
				StoredDataModule storedData = entry.obj.GetComponent<StoredDataModule>();
				if (storedData != null) {
					ObjectTemplate template = storedData.getTemplate();
					if (StructureModifiers.isModifier(template)) {
						updateModifier(id, entry);
					} else {
						updateNode(id, template, entry);
					}
				}
			}
		}

		/// <summary>
		/// The end of any move clears all markers for all objects.
		/// </summary>
		void onObjectMoved(int id, Vector3 from, Vector3 to, bool placed) {
			clearAllMarkers();
		}

		void updateModifier(int id, Engine.ObjectManager.Entry entry) {
			m_id = id;
			Engine.ObjectManager.instance.iterateEntries(onEntry);
			m_id = 0;
		}

		void updateNode(int id, ObjectTemplate template, Engine.ObjectManager.Entry entry) {
			Transform pristine = UnityUtils.getTransform(entry.obj, "Pristine");
			if (pristine != null) {
				float range = StructureModifiers.rangeAddition(template, entry.transform.position, m_id);
				float health = StructureModifiers.healthAddition(template, entry.transform.position, m_id);
				float weapon = StructureModifiers.weaponSpeedBonus(template, entry.transform.position, m_id);

				updateMarker(id, 1, entry.obj, pristine, template, range != 0.0f);
				updateMarker(id, 0, entry.obj, pristine, template, health != 0.0f);
				// Weapon speed is a multiplier, so its neutral value is 1. Range and health are
				// additions, so theirs is 0.
				updateMarker(id, 2, entry.obj, pristine, template, weapon != 1.0f);
			}
		}

		void clearAllMarkers() {
			for (int i = 0; i < MAX_MODIFIERS; ++i) {
				foreach (KeyValuePair<int, GameObject> pair in m_markers[i]) {
					UnityEngine.Object.Destroy(pair.Value);
				}
				m_markers[i].Clear();
			}
		}

		void clearAllMarkers(int id) {
			for (int i = 0; i < MAX_MODIFIERS; ++i) {
				if (m_markers[i].ContainsKey(id)) {
					if (m_markers[i][id] == null) {
						Logger.Crash("StructureModifierManager null object");
					} else {
						UnityEngine.Object.Destroy(m_markers[i][id]);
					}
					m_markers[i].Remove(id);
				}
			}
			updatePositions(id);
		}

		/// <summary>
		/// One marker keeps its height and is centred on x and z. For more, markers are spaced 1.25
		/// units apart along the camera's right axis. With three, offsets run -1.25, 0, +1.25; with
		/// two, -0.625, +0.625. With none, the loop does nothing, and a missing main camera leaves
		/// positions unchanged.
		/// </summary>
		public static void setMarkerPositions(List<Transform> markers, Transform parent) {
			if (markers.Count == 1) {
				if (markers[0] == null) {
					Logger.Crash("setMarkerPositions markers[0] null");
				}
				Vector3 position = markers[0].localPosition;
				position.x = 0.0f;
				position.z = 0.0f;
				markers[0].localPosition = position;
			} else {
				Camera camera = Camera.main;
				if (camera == null) {
					return;
				}

				// Inverting the parent's yaw-only rotation turns the camera's world right vector
				// into the parent's local frame, so the parent's pitch and roll are ignored.
				Matrix4x4 local = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0.0f, parent.rotation.eulerAngles.y, 0.0f), Vector3.one);
				local = Matrix4x4.Inverse(local);

				Vector3 cameraX = camera.transform.right;
				cameraX = local.MultiplyVector(cameraX);
				cameraX *= 1.25f;

				Vector3 offset = (markers.Count == 3) ? -cameraX : (cameraX * -0.5f);

				foreach (Transform transform in markers) {
					if (transform == null) {
						Logger.Crash("setMarkerPositions transform null");
						continue;
					}

					Vector3 position = transform.localPosition;
					float y = transform.localPosition.y;

					position = offset;
					position.y = y;

					offset += cameraX;

					transform.localPosition = position;
				}
			}
		}

		/// <summary>
		/// Markers are collected in type order 0, 1, 2, which fixes their left-to-right order. If
		/// the entry is gone, the error is logged and no layout is done.
		/// </summary>
		void updatePositions(int id) {
			List<Transform> markers = new List<Transform>();
			for (int i = 0; i < MAX_MODIFIERS; ++i) {
				if (m_markers[i].ContainsKey(id)) {
					if (m_markers[i][id] == null) {
						Logger.Crash("StructureModifierManager updatePositions null object");
					} else {
						markers.Add(m_markers[i][id].transform);
					}
				}
			}

			Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(id);
			if (entry == null) {
				Logger.Crash("StructureModifierManager null entry");
				return;
			}
			setMarkerPositions(markers, entry.obj.transform);
		}
	}
}
