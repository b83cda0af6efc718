/*
 * Holds a rectangle offset from its transform; Contains tests whether a world point lies strictly
 * inside it, with the rectangle's width and height shrunk by the camera's current zoom.
 */
using UnityEngine;

public class Box2D : MonoBehaviour {
    public float snapSize;
    public bool anchorCenter = true;
    public Rect box_rect;
    public bool actOnCollisionBox = true;

    public float z_depth = 30f;
    //check if the point contains..
    public bool Contains(Vector3 _world_pos) {
       
        // With width 4 and zoom 2, ppu is 0.5 and the half-width is 1; the center offset itself is
        // not scaled.
        float ppu = 1f / CameraAdaptable.cam_zoom;

        Vector2 c_center = new Vector2(transform.position.x + box_rect.center.x, transform.position.y + box_rect.center.y);
        Vector2 c_size = new Vector2(0.5f * box_rect.width * ppu, 0.5f * box_rect.height * ppu);

        // Strict comparisons make points exactly on an edge count as outside.
        return (_world_pos.x > c_center.x - c_size.x) &&
                (_world_pos.x < c_center.x + c_size.x) &&
                (_world_pos.y > c_center.y - c_size.y) &&
                (_world_pos.y < c_center.y + c_size.y);                

    }

}
