/*
 * Converts between a tooth's stored pose and full 4x4 matrices, and applies edits and
 * interpolation to that pose. The pose is a translation and quaternion in the frame of the
 * tooth-axis matrix, taken around a rotation centre that lies a given distance along that frame's
 * Y axis. GenerateTransform builds pivot * T(c) * T(move) * R(rot) * T(-c) * pivot.Inverse, and
 * ExtractTranslationAndRotation undoes exactly that product, so ChangeRotationCenter can
 * re-express one matrix around a different centre. The edit methods switch to the requested
 * centre, change t or r there, and switch back. Stored values use centre distance 0; rendering and
 * UI convert to RotationCenterDist when needed.
 */
using Talmero.Core;
using Talmero.Render;

namespace Talmero.App;

public static class TreatmentTransformUtils
{
    /// <summary>
    /// Computes the new translation and rotation after rotating a tooth around a given axis by a specified angle.
    /// </summary>
    public static (Vector3d t, Quaterniond r) ComputeRotate(Matrix4x4d axisMat, Vector3d t, Quaterniond r, 
        double c1, Vector3d localAxis, double degree, double c2)
    {
        // Re-expressing the pose around centre c2 leaves the overall matrix unchanged, so the
        // rotation applied below pivots about the c2 point instead of the c1 point.
        var rpresent = ChangeRotationCenter(axisMat, t, r, c1, c2);
        t = rpresent.t;
        r = rpresent.r;
        
        // These steps turn localAxis by the tooth's current rotation: tmp's rotation part is
        // axisMat * R(r) * axisMat.Inverse, so mapping out with axisMat, through tmp and back with
        // the inverse leaves R(r) * localAxis, an axis that follows the tooth as it turns.
        var tmp = GenerateTransform(axisMat, t, r, c2);
        var worldAxis = axisMat.MultiplyVector(in localAxis);
        localAxis = tmp.MultiplyVector(in worldAxis);
        localAxis = axisMat.Inverse.MultiplyVector(in localAxis);

        // Pre-multiplying applies the new turn after the existing rotation, about the axis as the
        // tooth is now oriented.
        r = Quaterniond.AxisAngleD(localAxis, degree) * r;
        // Converting back to c1 returns the caller's representation; the translation shifts so
        // that the c2 point stays where the rotation left it.
        return ChangeRotationCenter(axisMat, t, r, c2, c1);
    }
    
    /// <summary>
    /// Rotates the posed tooth about a line given in the axis frame by localAxisPivot and
    /// localAxis, not about the rotation centre; c1 is only the centre in which t and r are read
    /// and returned.
    /// </summary>
    public static (Vector3d t, Quaterniond r) ComputeRotate(Matrix4x4d axisMat, Vector3d t, Quaterniond r,
        double c1,
        Vector3d localAxis, Vector3d localAxisPivot, double degree)
    {
        var matrix = GenerateTransform(axisMat, t, r, c1);
        var worldAxisPivot = axisMat.Multiply3x4(localAxisPivot);
        // worldAxis holds the pivot point after the current pose, so the line moves with the
        // tooth; the direction below is mapped the same way and then normalized.
        var worldAxis = matrix.Multiply3x4(worldAxisPivot);
        var axis = axisMat.MultiplyVector(localAxis);
        var worldAxisAxis = matrix.MultiplyVector(axis).Normalized;
        var q = Quaterniond.AxisAngleD(worldAxisAxis, degree);
        // T(p) * R(q) * T(-p) rotates about the line through point p; left-multiplying the current
        // pose applies that turn after it.
        var trans = Matrix4x4d.Translate(in worldAxis) * Matrix4x4d.Rotate(in q);
        var multiply = trans * Matrix4x4d.Translate(-worldAxis) * matrix;
        return ExtractTranslationAndRotation(multiply, axisMat, c1);
    }

    /// <summary>
    /// Uses the same centre switch and axis handling as the first ComputeRotate, but adds the
    /// rotated move direction scaled by moveDist to t. For example, move (1,0,0), moveDist 2 and
    /// identity r add (2,0,0).
    /// </summary>
    public static (Vector3d t, Quaterniond r) ComputeTranslate(Matrix4x4d axisMat, Vector3d t, Quaterniond r, double c1, Vector3d move, double moveDist, double c2)
    {
        var rpresent = ChangeRotationCenter(axisMat, t, r, c1, c2);
        t = rpresent.t;
        r = rpresent.r;
        
        var tmp = GenerateTransform(axisMat, t, r, c2);
        var worldAxis = axisMat.MultiplyVector(in move);
        move = tmp.MultiplyVector(in worldAxis);
        move = axisMat.Inverse.MultiplyVector(in move);
        
        // Converting back to c1 keeps this offset intact because r is not altered, so the whole
        // tooth shifts by move * moveDist.
        t += move * moveDist;
        return ChangeRotationCenter(axisMat, t, r, c2, c1);
    }

    public static void ImportMatrix(TreatmentToothInfo info, in Matrix4x4d importMatrix)
    {
        ImportMatrix(info.toothAxis, info, importMatrix);
    }

    /// <summary>
    /// Imported matrices are read with centre distance 0, the stored convention; ExportMatrix
    /// composes with the same centre distance.
    /// </summary>
    public static void ImportMatrix(in Matrix4x4d axisMatrix, TreatmentToothInfo info, in Matrix4x4d importMatrix)
    {
        (info.translation, info.rotation) = ExtractTranslationAndRotation(importMatrix, axisMatrix, 0);
    }

    /// <summary>
    /// Uses centre distance 0 to match ImportMatrix, so exporting after importing a
    /// rotation-plus-translation matrix gives that matrix back, up to rounding.
    /// </summary>
    public static Matrix4x4d ExportMatrix(TreatmentToothInfo info)
    {
        return ComposeTargetMatrix(info.translation, info.rotation, info.toothAxis, 0.0);
    }
    
    public static void SetTransform(RenderObject item, TreatmentToothInfo info)
    {
        // info.translation and info.rotation are stored at centre 0; GenerateTransform(info)
        // converts them to RotationCenterDist before composing.
        var trans = GenerateTransform(info);
        item.SetLocalPositionAndRotation(trans.ExtractPosition(), trans.ExtractRotation());
    }

    public static void SetTransform(RenderObject item, TreatmentToothInfo prevInfo, TreatmentToothInfo info,
        float ratio)
    {
        // No interpolation happens between poses of different teeth; the item is left as it was.
        if (prevInfo.toothNumber != info.toothNumber)
            return;
        // Both poses are blended in their stored centre-0 form, where ratio 0 gives prevInfo and 1
        // gives info; the axis matrix and centre distance come from info only.
        var lerpTranslate = Vector3d.Lerp(in prevInfo.translation, in info.translation, ratio);
        var slerpRot = Quaterniond.Slerp(prevInfo.rotation, info.rotation, ratio);
        var m1 = GenerateTransform(info.toothAxis, lerpTranslate, slerpRot, 0, info.RotationCenterDist);
        item.SetLocalPositionAndRotation(m1.ExtractPosition(), m1.ExtractRotation());
    }

    /// <summary>
    /// Converts (move, rot) from centre from to centre to and composes there. Because extraction at
    /// to exactly inverts composition at to, the result matches the matrix composed directly at
    /// from, up to rounding.
    /// </summary>
    public static Matrix4x4d GenerateTransform(Matrix4x4d pivotMat, Vector3d move, Quaterniond rot, double from,
        double to)
    {
        var rpresent = ChangeRotationCenter(pivotMat, move, rot, from, to);
        var (t, r) = rpresent;
        return GenerateTransform(pivotMat, t, r, to);
    }

    public static Matrix4x4d GenerateTransform(TreatmentToothInfo info)
    {
        return GenerateTransform(info.toothAxis, info.translation, info.rotation, 0,
            info.RotationCenterDist);
    }

    /// <summary>
    /// Unlike the interpolating SetTransform, this makes no tooth-number check.
    /// </summary>
    public static Matrix4x4d GenerateTransform(TreatmentToothInfo prevInfo, TreatmentToothInfo info, float ratio)
    {
        var lerpTranslate = Vector3d.Lerp(in prevInfo.translation, in info.translation, ratio);
        var slerpRot = Quaterniond.Slerp(prevInfo.rotation, info.rotation, ratio);
        return GenerateTransform(info.toothAxis, lerpTranslate, slerpRot, 0, info.RotationCenterDist);
    }

    public static (Vector3d t, Quaterniond r) GetToothAxisPivotLocalPositionAndRotation(RenderObject item,
        TreatmentToothInfo info)
    {
        var axisMat = info.toothAxis;
        var mInternal = GenerateTransform(axisMat, info.translation, info.rotation, 0, info.RotationCenterDist);
        // The product maps the tooth-axis frame through the pose and then through the parent's
        // LocalToWorld, giving that frame's world position and rotation; with no parent, the
        // identity leaves it in the pose's space.
        var multiply = (item.Parent?.LocalToWorld ?? Matrix4x4d.Identity) * mInternal * axisMat;
        return (multiply.ExtractPosition(), multiply.ExtractRotation());
    }

    public static Vector3d GetRotationCenter(TreatmentToothInfo info)
    {
        var axisMat = info.toothAxis;
        var mInternal = GenerateTransform(axisMat, info.translation, info.rotation, 0, info.RotationCenterDist);
        var multiply = mInternal * axisMat;
        var yAxis = multiply.MultiplyVector(Vector3d.AxisYm).Normalized;
        var zero = Vector3d.Zero;
        // The centre is the posed axis origin moved RotationCenterDist along the posed, normalized
        // AxisYm direction; no parent transform is applied.
        return multiply.Multiply3x4(zero) + yAxis * info.RotationCenterDist;
    }

    public static (Vector3d t, Quaterniond r) ChangeRotationCenter(Matrix4x4d axisMatrix, Vector3d t, Quaterniond r, double fromDist,
        double toDist)
    {
        // Exact equality skips the round trip, which would otherwise add rounding error.
        if (fromDist == toDist)
            return (t, r); // No change needed if fromDist and toDist are the same.
        // Composing at fromDist and extracting at toDist keeps the matrix and r, and changes only
        // t, by (c1 - c2) - R(c1 - c2) with c = -dist * Y. With identity r, the translation stays
        // the same.
        var internalTransform = GenerateTransform(axisMatrix, t, r, fromDist);
        return ExtractTranslationAndRotation(internalTransform, axisMatrix, toDist);
    }
    
    // Converts between the internal representation and the UI representation.
    // Translate in z-axis and rotate in x- and y-axis are always negated.
    // If the tooth is right, translate in x-axis and rotate in y-axis are negated.
    // Rotate in z-axis is negated if tooth is left.
    // If the tooth is lower, translate in x-axis and rotate in y- and z-axis are negated.
    public static (Vector3d t, Vector3d r) ConvertInternalAndUIPresent(
        Vector3d t, Vector3d r, ToothId toothNum)
    {
        // Every change is a sign flip that depends only on toothNum, so applying the method twice
        // restores its input and it converts in both directions. For a lower right tooth, t
        // (1,2,3) and r (10,20,30) become t (1,2,-3) and r (-10,-20,-30): r.y is flipped three
        // times and t.x twice.
        t.z = -t.z;
        r.y = -r.y;
        r.x = -r.x;
        if (toothNum.IsRight)
        {
            t.x = -t.x;
            r.y = -r.y;
        }
        else
        {
            r.z = -r.z;
        }
        if(toothNum.IsLower)
        {
            r.y = -r.y;
            r.z = -r.z;
            t.x = -t.x;
        }
        return (t, r);
    }
    
    /// <summary>
    /// Inside the axis frame, the tooth rotates about point c and is then shifted by move; pivotMat
    /// and its inverse carry this into and out of that frame.
    /// </summary>
    private static Matrix4x4d GenerateTransform(Matrix4x4d pivotMat, Vector3d move, Quaterniond rot, Vector3d rotationCenterMove)
    {
        var invPivotMat = pivotMat.Inverse;
        var cc_t_neg = Matrix4x4d.Translate(-rotationCenterMove);
        var r = Matrix4x4d.Rotate(in rot);
        var m = Matrix4x4d.Translate(in move);
        var cc_t = Matrix4x4d.Translate(in rotationCenterMove);
        return pivotMat * cc_t * m * r * cc_t_neg * invPivotMat;
    }
    
    private static Matrix4x4d GenerateTransform(Matrix4x4d pivotMat, Vector3d move, Quaterniond rot, double rotCenterDist)
    {
        // A distance d places the centre at -d on the axis frame's Y axis, so d = 5 gives
        // (0,-5,0); the extraction and ComposeTargetMatrix overloads use the same mapping.
        rotCenterDist = -rotCenterDist;
        return GenerateTransform(pivotMat, move, rot, Vector3d.AxisY * rotCenterDist);
    }
    
    private static (Vector3d t, Quaterniond r) ExtractTranslationAndRotation(
        Matrix4x4d target, Matrix4x4d axisMat, Vector3d rotationCenterMove)
    {
        var invPivotMat = axisMat.Inverse;
        
        var cc_t_neg = Matrix4x4d.Translate(-rotationCenterMove);
        var cc_t = Matrix4x4d.Translate(in rotationCenterMove);

        // Strips the pivot conjugation and centre shift in reverse order, which leaves T(move) *
        // R(rot) when target was built with the same axisMat and centre.
        var multiply = cc_t_neg * invPivotMat * target * axisMat * cc_t;
        return (multiply.ExtractPosition(), multiply.ExtractRotation());
    }
    
    private static (Vector3d t, Quaterniond r) ExtractTranslationAndRotation(
        Matrix4x4d target, Matrix4x4d axisMat, double rotationCenterDist)
    {
        rotationCenterDist = -rotationCenterDist;
        return ExtractTranslationAndRotation(target, axisMat,
            Vector3d.AxisY * rotationCenterDist);
    }
    
    /// <summary>
    /// Builds the same product as the private GenerateTransform; ExportMatrix calls it with
    /// distance 0.
    /// </summary>
    private static Matrix4x4d ComposeTargetMatrix(Vector3d move, Quaterniond rot,
        Matrix4x4d axisMat, double rotationCenterDist)
    {
        rotationCenterDist = -rotationCenterDist;
        return ComposeTargetMatrix(move, rot, axisMat, Vector3d.AxisY * rotationCenterDist);
    }
    
    private static Matrix4x4d ComposeTargetMatrix(Vector3d move, Quaterniond rot,
        Matrix4x4d axisMat, Vector3d rotationCenter)
    {
        var invPivotMat = axisMat.Inverse;
        
        var cc_t_neg = Matrix4x4d.Translate(-rotationCenter);
        var r = Matrix4x4d.Rotate(in rot);
        var m = Matrix4x4d.Translate(in move);
        var cc_t = Matrix4x4d.Translate(in rotationCenter);

        return axisMat * cc_t * m * r * cc_t_neg * invPivotMat;
    }
    
    public static (Vector3d t, Vector3d r) GetUIRepresentationTransform(TreatmentToothInfo info)
    {
        return GetUIRepresentationTransform(info, info.RotationCenterDist);
    }
    
    public static (Vector3d t, Vector3d r) GetUIRepresentationTransform(TreatmentToothInfo info,
        string rotationCenterKey)
    {
        // Looks up a named centre distance in info.rotCenterDict and reports the pose around that
        // centre.
        return GetUIRepresentationTransform(info,
            info.rotCenterDict[rotationCenterKey]);
    }
    
    public static (Vector3d t, Vector3d r) GetUIRepresentationTransform(TreatmentToothInfo info,  
        double rotationCenterDist)
    {
        // Stored values are at centre 0, so the pose is re-expressed around the requested centre
        // first; only the displayed translation depends on that choice, not the rotation.
        var (infoTranslate, infoRotate) = ChangeRotationCenter(
            info.toothAxis, 
            info.translation, info.rotation, 
            0, rotationCenterDist);
    
        // The rotation becomes Euler angles before the per-tooth sign flips are applied.
        var (pTranslate, pRotate) = ConvertInternalAndUIPresent(infoTranslate,
            infoRotate.GetEuler(), info.toothNumber);
        return (pTranslate, pRotate);
    }
}
