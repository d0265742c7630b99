namespace shmemwrapper
{
  // Message ids of the shared-memory channel; test_messageLoop returns one of these.
  public enum PROTO_CMD_DATA_NAMES
  {
    INVALID_INVALID_0 = 0,
    NEW_LINE_4 = 4,
    NEW_PLINE_5 = 5,
    NEW_CIRCLE_6 = 6,
    NEW_POINT_7 = 7,
    NEW_POINTS_8 = 8,
    NEW_POLYGON_9 = 9,
    NEW_SPHERE_10 = 10,
    NEW_BOX_11 = 11,
    NEW_CYLINDER_12 = 12,
    NEW_QUAD_MESH_13 = 13,
    NEW_FLEX_TUBE_14 = 14,
    NEW_ARC_15 = 15,
    NEW_BEND_16 = 16,
    NEW_EXTRUSION_17 = 17,
    CLEAR_POINTS_18 = 18
  }
}
