/*
 * Declares MaterialBinder with no members. The usings alias Unity's Color, MeshTopology, Object,
 * Quaternion, Vector3 and Vector4 types.
 */
using System;
using Talmero.Core;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Color = UnityEngine.Color;
using MeshTopology = UnityEngine.MeshTopology;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

namespace Talmero.App.Render
{
    public class MaterialBinder
    {
    }
}
