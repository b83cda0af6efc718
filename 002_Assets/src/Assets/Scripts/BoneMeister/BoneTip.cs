/*
 * Each component is one bone of a 2D skeleton: it holds a local pose (position, rotation, scale
 * and draw order) plus a sprite choice. It derives global values by chaining through parentBone up
 * to the SkeletalSprite found in its parents. LateUpdate compares the pose with a snapshot, and on
 * a change SetDirtyBone flags the bone and every descendant. UpdateBoneSubchain then recomputes
 * flagged bones top-down, because each child reads its parent's freshly computed globals, and
 * repositions each bone's sprite object, whose look comes from the skeleton's shared spriteList.
 * PoseBone copies a bone's editable fields to and from a space-separated text line.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using WeldaTor;

[ExecuteInEditMode]
public class BoneTip : MonoBehaviour
{

    public SkeletalSprite _skel;
    /// <summary>
    /// Cached transform of _skel, filled in OnEnable and lazily in GetBoneGlobalDepth;
    /// UpdateBoneSubchain does nothing while it is missing.
    /// </summary>
    private Transform _skel_t;
    public bool editScale = false;
    public BoneTip parentBone;
    /// <summary>
    /// Walked by SetDirtyBone and UpdateBoneSubchain; UpdateBoneSubchain skips null entries.
    /// </summary>
    public List<BoneTip> children_bone = new List<BoneTip>();

    public Vector2 bone_pos = Vector2.zero;
    public float bone_rot = 0;
    public Vector2 bone_scale = Vector2.one;
    public float bone_order = 0; //bones with lower order are placed below other bones, higher order ones above others

    public float boneSize = 0.5f;
    public Color boneColor = Color.grey;

    public Vector2 g_pos
    {
        get
        {
            return g_bone_pos;
        }
    }
    public float g_rot
    {
        get
        {
            return g_bone_rot;
        }
    }
    public Vector2 g_scale
    {
        get
        {
            return g_bone_scale;
        }
    }
    /// <summary>
    /// Scratch value: the local position with each axis flipped by the sign of the skeleton's lossy
    /// scale.
    /// </summary>
    private Vector2 computed_bone_pos = new Vector2();
    /// <summary>
    /// Global position relative to the skeleton's position; GetSpritePosition and
    /// GetBoneGlobalPosition add last_skel_pos afterwards.
    /// </summary>
    private Vector2 g_bone_pos = new Vector2();
    private float g_bone_rot = 0; //global bone rotation, parentRot + bonerot
    /// <summary>
    /// Global rotation including the skeleton's own z rotation; children rotate their offsets by
    /// it.
    /// </summary>
    protected Quaternion g_bone_rot_quat;
    /// <summary>
    /// For a root bone this is bone_scale times the skeleton's lossy scale; other bones keep their
    /// own bone_scale, not a product of their ancestors' scales.
    /// </summary>
    private Vector2 g_bone_scale;

    public Transform spriteRef = null;
    public SpriteRenderer spriteTex = null;
    public Color spriteColor = Color.white;

    public float spriteIdx = -1f;
    public bool visibleSprite = true;

    /// <summary>
    /// Depth gap per order step, shared by every bone: order 3 puts the sprite 0.003 below the
    /// skeleton's z.
    /// </summary>
    public static float z_step = 0.001f;

    /// <summary>
    /// Snapshot of the editable fields from the last frame they changed, compared in LateUpdate to
    /// detect edits.
    /// </summary>
    private Vector2 last_bone_pos;
    private float last_bone_rot;
    private Vector2 last_bone_scale;
    private float last_bone_order;
    /// <summary>
    /// Index of the sprite last assigned to the renderer, so that UpdateSprite swaps the sprite
    /// only when the index changes; -1 forces the next assignment.
    /// </summary>
    private float old_sprite_idx = -1f;
    private float last_sprite_idx = 0;
    private bool last_sprite_visible = false;
    private Color last_sprite_color;

    /// <summary>
    /// Skeleton transform values, recorded each LateUpdate and whenever a dirty bone is recomputed;
    /// sprite placement and the Get methods use these copies rather than the live transform.
    /// </summary>
    private Vector2 last_skel_pos;
    private float last_skel_rot;

    public bool editSprite = false;
    /// <summary>
    /// Set for the bone and all its descendants together, and cleared only after UpdateBoneSubchain
    /// has recomputed the bone.
    /// </summary>
    private bool dirty_bone = false;

    void OnEnable()
    {
        // The bone needs a SkeletalSprite above it, since _skel is dereferenced on the next line.
        _skel = GameObjectUtil.GetComponentInParents<SkeletalSprite>(gameObject);
        _skel_t = _skel.transform;

        if (!Application.isPlaying)
        {
            // In edit mode, forgetting the assigned index makes the next UpdateSprite reassign the
            // sprite.
            old_sprite_idx = -1;
        }
        if (Application.isPlaying)
        {
            this.editSprite = false;
        }

        // Flags the bone so that the next UpdateBoneSubchain recomputes it; UpdateSprite runs now
        // with the globals already stored.
        SetDirtyBone();
        UpdateSprite();
    }
    void LateUpdate()
    {
        // Recovers the renderer when only the sprite transform is set.
        if (!spriteTex && spriteRef)
            spriteTex = spriteRef.gameObject.GetComponent<SpriteRenderer>();
        // An edit to any pose or sprite field, from the inspector or from other code, is caught
        // here; the bone itself is recomputed only later, when UpdateBoneSubchain runs on it or on
        // an ancestor.
        bool updated = last_bone_pos != bone_pos || last_bone_rot != bone_rot ||
                        last_bone_scale != bone_scale || last_bone_order != bone_order ||
                        last_sprite_idx != spriteIdx || last_sprite_visible != visibleSprite ||
                        last_sprite_color != spriteColor;
        if (updated)
        {
            SetDirtyBone();
            last_bone_pos = bone_pos;
            last_bone_rot = bone_rot;
            last_bone_scale = bone_scale;
            last_bone_order = bone_order;
            last_sprite_idx = spriteIdx;
            last_sprite_visible = visibleSprite;
            last_sprite_color = spriteColor;
        }
        // Recorded every frame even when nothing changed, so sprite placement follows the
        // skeleton's current position and rotation.
        last_skel_rot = _skel_t.rotation.eulerAngles.z;
        last_skel_pos = _skel_t.position;
    }

    public void SetDirtyBone()
    {
        // A bone that is already dirty has an already flagged subtree, so the walk stops here.
        if (dirty_bone)
            return;
        if (children_bone == null)
            children_bone = new List<BoneTip>();
        dirty_bone = true;
        foreach (BoneTip child_bone in children_bone)
        {
            if (!child_bone.dirty_bone)
                child_bone.SetDirtyBone();
        }
    }

    /// <summary>
    /// Recomputes this bone if it is flagged, then recurses into every child regardless, since a
    /// child can be dirty while its parent is clean; calling it on the root updates the whole tree
    /// parents-first.
    /// </summary>
    public void UpdateBoneSubchain()
    {
        if (!_skel_t)
            return;
        if (dirty_bone)
        {
            last_skel_pos = _skel_t.position;
            last_skel_rot = _skel_t.rotation.eulerAngles.z;

            // Starts from the sign of the skeleton's x scale: a negative x scale mirrors the
            // skeleton and flips the bone's local x.
            computed_bone_pos.x = _skel_t.lossyScale.x;
            computed_bone_pos.x = Mathf.Sign(computed_bone_pos.x);
            bool mirrored = computed_bone_pos.x < 0f;

            computed_bone_pos.x *= bone_pos.x;
            computed_bone_pos.y = Mathf.Sign(_skel_t.lossyScale.y) * bone_pos.y;

            if (parentBone)
            {
                Quaternion rot_quat = parentBone.g_bone_rot_quat;
                // Under mirroring, the parent's rotation is inverted so that offsets turn the
                // opposite way.
                if (mirrored)
                    rot_quat = Quaternion.Inverse(rot_quat);

                // Example: a parent at (1,0) rotated 90 degrees with bone_scale (2,1), and a child
                // with bone_pos (1,0); the scaled offset (2,0) rotates to (0,2), giving (1,2).
                g_bone_pos = parentBone.g_bone_pos + (Vector2)(rot_quat * Vector2.Scale(computed_bone_pos, parentBone.bone_scale));
                g_bone_scale = bone_scale;
                g_bone_rot = bone_rot + parentBone.g_bone_rot;
            }
            else
            {
                g_bone_pos = computed_bone_pos;
                g_bone_scale = Vector2.Scale(bone_scale, _skel_t.lossyScale);
                g_bone_rot = bone_rot;
            }
            // The skeleton's rotation goes only into the quaternion, so children and sprite
            // offsets turn with the skeleton while g_bone_rot stays relative to it.
            g_bone_rot_quat = Quaternion.Euler(0, 0, g_bone_rot + last_skel_rot);
            UpdateSprite();
            dirty_bone = false;
        }

        for (int i = 0; i < children_bone.Count; i++)
        {
            if (children_bone[i] != null)
                children_bone[i].UpdateBoneSubchain();
        }
    }

    public void UpdateSprite(bool force_update = false)
    {
        // spriteIdx is a float; it is usable when it lies in [0, Count), and it is truncated to an
        // int index, so 2.7 selects entry 2.
        bool spriteIsUsable = spriteIdx >= 0f && spriteIdx < _skel.spriteList.Count;
        if (spriteTex)
            spriteTex.enabled = visibleSprite;
        // An existing sprite object is still repositioned when the index is out of range; only its
        // sprite and color are left untouched.
        if (spriteIsUsable || spriteRef)
        {
            if (visibleSprite)
            {
                if (spriteRef == null)
                {
                    // Created lazily and parented under the skeleton's child named sprites when
                    // the skeleton transform is cached.
                    GameObject spriteObj = new GameObject(this.name + "_sprite");
                    if (_skel_t)
                        spriteObj.transform.parent = _skel_t.FindChild("sprites");
                    spriteRef = spriteObj.transform;
                    spriteTex = spriteObj.AddComponent<SpriteRenderer>();
                }

                spriteRef.rotation = GetSpriteRotation();
                Vector3 spriteRefPos = GetSpritePosition();

                spriteRef.position = spriteRefPos;
                Vector3 sprite_scale = bone_scale;
                sprite_scale.z = 1;
                // Mirrored skeletons flip the sprite horizontally to match the negated x position
                // and rotation.
                if (_skel.isMirror)
                    sprite_scale.x = -sprite_scale.x;
                spriteRef.localScale = sprite_scale;

                if (spriteTex && spriteIsUsable)
                {
                    // The sprite is swapped only on an index change or on force_update, while the
                    // color is reapplied on every call.
                    if (old_sprite_idx != spriteIdx || force_update)
                    {
                        spriteTex.sprite = _skel.spriteList[(int)spriteIdx].sprite;
                        old_sprite_idx = spriteIdx;
                    }
                    spriteTex.color = spriteColor;
                }
            }
        }
    }

    /// <summary>
    /// Takes the sprite's stored offset, scales it by the bone's global scale, turns it by the
    /// global rotation and adds the bone position; it then mirrors x if needed, shifts by the
    /// recorded skeleton position and sets z from the bone order.
    /// </summary>
    public Vector3 GetSpritePosition()
    {
        bool spriteIsUsable = spriteIdx >= 0f && spriteIdx < _skel.spriteList.Count;
        Vector2 spriteOffset = spriteIsUsable ? _skel.spriteList[(int)spriteIdx].offset : Vector2.zero;
        Vector3 pos = (Vector3)(g_bone_pos + ((Vector2)(g_bone_rot_quat * Vector2.Scale(spriteOffset, g_bone_scale))));
        if(_skel.isMirror)
            pos.x = -pos.x;
        pos += (Vector3)last_skel_pos;
        pos.z = GetBoneGlobalDepth();
        return pos;
    }

    /// <summary>
    /// The offset lives in the skeleton's shared spriteList entry, so every bone showing the same
    /// index picks it up; out-of-range indices are ignored.
    /// </summary>
    public void SetSpriteOffset(Vector2 _new_offset)
    {
        bool spriteIsUsable = spriteIdx >= 0f && spriteIdx < _skel.spriteList.Count;
        if (spriteIsUsable)
            _skel.spriteList[(int)spriteIdx].offset = _new_offset;
    }
    /// <summary>
    /// In editSprite mode the sprite ignores both the bone and the base rotation and follows only
    /// the skeleton; otherwise the base rotation is subtracted, negated for a negative x bone
    /// scale.
    /// </summary>
    public Quaternion GetSpriteRotation()
    {
        bool spriteIsUsable = spriteIdx >= 0f && spriteIdx < _skel.spriteList.Count;
        float _baseRot = spriteIsUsable ? _skel.spriteList[(int)spriteIdx].baseRot : 0f;
        if (bone_scale.x < 0)
            _baseRot = -_baseRot;
        float _rot = (editSprite ? 0 : (g_bone_rot - _baseRot));
        if (_skel.isMirror)
            _rot = -_rot;
        return Quaternion.Euler(0, 0, _rot + last_skel_rot);
    }

    public Vector3 GetSpriteScale()
    {
        return Vector3.one;
    }

    public Vector2 GetBoneGlobalPosition()
    {
        Vector2 ret_pos = g_bone_pos;
        if (_skel.isMirror)
            ret_pos.x = -ret_pos.x;
        return last_skel_pos + ret_pos;
    }

    /// <summary>
    /// Example: a skeleton at z 0 with bone_order 2.4 rounds to 2, giving z -0.002; a fractional
    /// order matters only after rounding.
    /// </summary>
    public float GetBoneGlobalDepth()
    {
        if (!_skel_t)
        {
            _skel_t = _skel.transform;
        }
        return _skel_t.position.z - Mathf.Round(bone_order) * z_step;
    }

    public float GetBoneGlobalRotation()
    {
        // The recorded skeleton z rotation plus the bone's global rotation, negated under
        // mirroring as in GetSpriteRotation.
        return last_skel_rot + (_skel.isMirror ? -g_bone_rot : g_bone_rot);
    }

    public Vector2 GetBoneGlobalScale()
    {
        // This is the bone's own scale, not the accumulated g_bone_scale, with x negated when
        // mirrored.
        Vector2 ret_scale = bone_scale;
        if (_skel.isMirror)
            ret_scale.x = -ret_scale.x;
        return ret_scale;
    }

    /// <summary>
    /// Stores the current global rotation as the sprite's base, so GetSpriteRotation yields zero at
    /// this pose; the sign flip for a negative x scale cancels the one in GetSpriteRotation.
    /// </summary>
    public void SetSpriteBaseRotation()
    {
        bool spriteIsUsable = spriteIdx >= 0f && spriteIdx < _skel.spriteList.Count;
        if (spriteIsUsable)
            _skel.spriteList[(int)spriteIdx].baseRot = bone_scale.x < 0 ? -g_bone_rot : g_bone_rot;
    }

    public void ResetSpriteBaseRotation()
    {
    }

    /// <summary>
    /// Copy of a bone's editable fields keyed by GameObject name; global values and children are
    /// not included.
    /// </summary>
    [Serializable]
    public class PoseBone
    {
        public string boneName = "";
        public Vector2 bone_pos = Vector2.zero;
        public float bone_rot = 0f;
        public Vector2 bone_scale = Vector2.one;
        public float bone_order = 0;
        public float spriteIdx = -1;
        public bool visibleSprite = true;
        public Color spriteColor = Color.white;
        public PoseBone()
        {

        }

        public PoseBone(PoseBone _copy)
        {
            boneName = _copy.boneName;
            bone_pos = _copy.bone_pos;
            bone_rot = _copy.bone_rot;
            bone_scale = _copy.bone_scale;
            bone_order = _copy.bone_order;
            spriteIdx = _copy.spriteIdx;
            visibleSprite = _copy.visibleSprite;
            spriteColor = _copy.spriteColor;
        }

        public PoseBone(BoneTip _copy)
        {
            boneName = _copy.gameObject.name;
            bone_pos = _copy.bone_pos;
            bone_rot = _copy.bone_rot;
            bone_scale = _copy.bone_scale;
            bone_order = _copy.bone_order;
            spriteIdx = _copy.spriteIdx;
            visibleSprite = _copy.visibleSprite;
            spriteColor = _copy.spriteColor;
        }

        /// <summary>
        /// Fields in order: name, position x and y, rotation, scale x and y, S or N for sprite
        /// visibility, sprite index, order and color r g b a, each followed by a space. The name
        /// must hold no spaces for ParseBone to read the fields back in place.
        /// </summary>
        public string DumpBone()
        {
            string ret_dump = "";
            ret_dump += boneName + " ";
            ret_dump += bone_pos.x + " ";
            ret_dump += bone_pos.y + " ";
            ret_dump += bone_rot + " ";
            ret_dump += bone_scale.x + " ";
            ret_dump += bone_scale.y + " ";
            ret_dump += visibleSprite ? "S" : "N";
            ret_dump += " ";
            ret_dump += spriteIdx + " ";
            ret_dump += bone_order + " ";
            ret_dump += spriteColor.r + " ";
            ret_dump += spriteColor.g + " ";
            ret_dump += spriteColor.b + " ";
            ret_dump += spriteColor.a + " ";
            return ret_dump;
        }

        public void ParseBone(string pose_string)
        {
            // Empty entries are dropped, so repeated or trailing spaces are harmless; fields
            // missing from the end keep their current values, and a field that fails to parse is
            // set to 0 by TryParse.
            string[] bone_data = pose_string.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (bone_data.Length >= 1)
                boneName = bone_data[0];
            if (bone_data.Length >= 2)
                float.TryParse(bone_data[1], out bone_pos.x);
            if (bone_data.Length >= 3)
                float.TryParse(bone_data[2], out bone_pos.y);
            if (bone_data.Length >= 4)
                float.TryParse(bone_data[3], out bone_rot);
            if (bone_data.Length >= 5)
                float.TryParse(bone_data[4], out bone_scale.x);
            if (bone_data.Length >= 6)
                float.TryParse(bone_data[5], out bone_scale.y);
            // Any token other than S hides the sprite.
            if (bone_data.Length >= 7)
                visibleSprite = bone_data[6] == "S";
            if (bone_data.Length >= 8)
                float.TryParse(bone_data[7], out spriteIdx);
            if (bone_data.Length >= 9)
                float.TryParse(bone_data[8], out bone_order);
            if (bone_data.Length >= 10)
                float.TryParse(bone_data[9], out spriteColor.r);
            if (bone_data.Length >= 11)
                float.TryParse(bone_data[10], out spriteColor.g);
            if (bone_data.Length >= 12)
                float.TryParse(bone_data[11], out spriteColor.b);
            if (bone_data.Length >= 13)
                float.TryParse(bone_data[12], out spriteColor.a);
        }
    }

}
