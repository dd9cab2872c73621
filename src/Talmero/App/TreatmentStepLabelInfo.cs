using System;
using Talmero.Core;
using Talmero.IData;
using Newtonsoft.Json;

namespace Talmero.App
{
    [Serializable]
    public class TreatmentStepLabelInfo
    {
        /// <summary>
        /// Method gives the direction in which a label carries across stages.
        /// </summary>
        public enum Method
        {
            Positive,   // 이전 스테이지에서 다음 스테이지 방향
            Negative    // 다음 스테이지에서 이전 스테이지 방향
        }
        public enum AlignType
        {
            One,        // 하나의 스테이지에만 라벨 표시
            SpreadNext    // 선택된 이름을 이전 스텝 찾아가면서 라벨 표시 (preceed)
        }

        public enum AlignLabelType
        {
            Static,
            AutoScale
        }
        /// <summary>
        /// Pose of the label. Its anchor on the mesh is kept separately, in targetFaceId and
        /// baryCoord.
        /// </summary>
        public Vector3d position;
        public Quaterniond rotation;
        public Vector3d scale;
        public float fontSize;
        public float thickness;
        public string text;
        public Method method;

        public ModelType modelLocation;
        public AlignType alignType;
        public AlignLabelType alignLabelType;

        /// <summary>
        /// Label의 target center 정보는 index가 아닌 FaceId로 저장한다.
        /// index는 mesh에 따라 달라지기 때문에, FaceId가 유일한 값이 될 수 있다.
        /// </summary>
        public FaceId targetFaceId = FaceId.InvalidId;

        /// <summary>
        /// baryCoord는 targetFaceId와 함께 사용되는 정보다.
        /// text target center의 barycentric coord 정보가 담겨져있다.
        /// Label이 추가될 때, snap이 된다면 vertex가 꼭지점에 가까운 경우에 이 정보가 아무 의미가 없기 때문에
        /// face에 대해서만 유일성이 보장되며, face의 barycentric coord 정보가 담겨져있다.
        /// face(triangle)는 각 verterx로 정의되므로, barycoord의 단위는 vertex에 대한 weight이다.
        /// (0.33, 0.33, 0.33) = midle of face, (1, 0, 0) = (0, 1, 0) = (0, 0, 1) = vertex
        /// </summary>
        public Vector3d baryCoord = Vector3d.Zero;
    }
}
