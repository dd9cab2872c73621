/*
 * Plain value struct bundling what is needed to add an attachment: the target tooth, its source, a
 * name and a local position, rotation and scale.
 */
using Talmero.Core;

namespace Talmero.App.Logic
{
    public struct AttachAddInfo
    {
        public ToothId toothId;
        public AttachSource attachSource;
        public string attachName;
        public Vector3d localPosition;
        public Quaterniond localRotation;
        public Vector3d localScale;
    }
}
