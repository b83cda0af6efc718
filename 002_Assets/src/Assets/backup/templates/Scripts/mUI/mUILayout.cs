/*
 * Anchor and reference enums for layout placement; none comes first in each, except RefType, where
 * none is last.
 */
using UnityEngine;

public enum RefAnchorVertical{
	none,
	top,
	middle,
	bottom
}

public enum RefAnchorHorizontal{
	none,
	left,
	center,
	right
}

public enum RefAnchor{
	none,
	bottom_left,
	bottom_center,
	bottom_right,
	middle_left,
	middle_center,
	middle_right,
	top_left,
	top_center,
	top_right
}

public enum RefType{
	self,
	parent,
	global,
	none
}
