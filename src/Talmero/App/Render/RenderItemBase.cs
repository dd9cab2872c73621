/*
 * Base for every render item: it ties one RenderObject to one Unity GameObject through a
 * RenderItemComponent and keeps the two in step. The constructor creates or adopts the game object
 * and claims its component. It then installs callbacks on the render object that push visibility,
 * name, transform, parent and layer changes into Unity, and forwards material-list changes to
 * OnMaterialChanged, which edits the renderer's sharedMaterials through the MaterialProvider.
 * Teardown runs once through InternalDestroy, whether the render object is disposed or Unity
 * destroys the game object, and two flags stop those paths from re-entering each other. Subclasses
 * supply CreateBaseObject and OnDestroyItem, and may override GetRender and the per-frame hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.Core;
using Talmero.Render;
using UnityEngine;

namespace Talmero.App.Render
{
    public abstract class RenderItemBase
    {
        /// <summary>
        /// The component claimed in SetGameObject. It forwards Unity's frame and destroy calls to
        /// this item.
        /// </summary>
        private RenderItemComponent _component;
        /// <summary>
        /// Set in InternalDestroy's finally block, even when a teardown step threw.
        /// </summary>
        private bool _destroyed = false;
        private bool _isDestroying;     // 재진입 방지

        protected GameObject _gameObject;
        protected RenderObject _renderObj;
        // 머티리얼 관리 추가
        private MaterialProvider _materialProvider;

        /// <summary>
        /// True from the moment teardown starts, so work triggered during teardown, such as
        /// UpdateMesh, returns early.
        /// </summary>
        public bool Destroyed => _destroyed || _isDestroying;

        // Unity게임 객체
        public GameObject GameObject => _gameObject;

        // Transform 컴포넌트
        public Transform Transform => _gameObject.transform;

        // RenderObject 객체
        public RenderObject RenderObject => _renderObj;

        /// <summary>
        /// Set by RenderManager.AddEvent. parentCb uses it to find parent transforms, so it must be
        /// set before the first parent change.
        /// </summary>
        internal RenderManager RenderManager { get; set; }

        internal MaterialProvider MaterialProvider
        {
            get => _materialProvider;
            // A non-null provider triggers OnMaterialProviderAssigned, so subclasses can add their
            // materials once a provider exists. Assigning null only clears the field.
            set
            {
                _materialProvider = value;
                if (_materialProvider != null)
                {
                    OnMaterialProviderAssigned();
                }
            }
        }

        protected virtual void OnMaterialProviderAssigned() { }

        // 이 객체를 리네임 할 수 있습니다. RenderObject의 이름도 변경합니다.
        public string Name
        {
            get => _renderObj.Name;
            set => _renderObj.Name = value;
        }

        // 렌더 아이템의 기본 생성자 - 서브클래스에서 사용됩니다.
        protected RenderItemBase(RenderObject obj, GameObject unityObj)
        {
            // The game object must exist first, because SetRenderObject writes the transform,
            // name, layer and visibility into it.
            SetGameObject(unityObj);
            SetRenderObject(obj);
        }

        // 생성자: 기존 객체를 덮어씌우며 생성합니다.
        protected RenderItemBase(RenderObject obj, EmptyItem swap)
        {
            // 기존 객체의 작동 중지
            swap._renderObj.ClearCallbacks();
            // Releasing the component lets SetGameObject claim it for this item. Otherwise
            // SetGameObject would throw because an item is already assigned.
            swap._component.ClearOwnerShip();
            // The old item no longer owns the game object, so it must not react when its render
            // object is disposed.
            swap._renderObj.disposeEvent -= swap.OnRenderObjectDisposed;

            // 이전 객체로부터 렌더 매니저, 머티리얼 가져오기
            this.RenderManager = swap.RenderManager;
            // The setter calls OnMaterialProviderAssigned here, before the derived constructor
            // body runs, so overrides must cope with their own fields still unset.
            this.MaterialProvider = swap.MaterialProvider;
            swap.RenderManager = null;      // 매니저에서 제거하면 null이 되므로 미리 null로 세팅
            swap.MaterialProvider = null;
            SetGameObject(swap._gameObject);
            SetRenderObject(obj);
        }

        /// <summary>
        /// Once the item is destroyed, _gameObject is null, so this logs an error and returns null.
        /// </summary>
        public T GetComponent<T>() where T : Component
        {
            if (_gameObject == null)
            {
                Debug.LogError("GameObject is not set.");
                return null;
            }
            return _gameObject.GetComponent<T>();
        }

        // 게임객체를 설정합니다. 파라미터가 null이면 생성합니다.
        private void SetGameObject(GameObject game)
        {
            if (game == null)
            {
                // CreateBaseObject runs inside the base constructor, before the derived
                // constructor body, so it may rely only on derived fields it sets itself.
                _gameObject = CreateBaseObject();
            }else{
                _gameObject = game;
            }

            _component = _gameObject.GetComponent<RenderItemComponent>();
            if (_component == null)
            {
                _component = _gameObject.AddComponent<RenderItemComponent>();
            }

            // A game object can back only one item. Adopting one that another item still owns
            // throws.
            if (_component.Item == null)
            {
                _component.SetItem(this);
            }
            else
            {
                throw new Exception("RenderItemComponent already has an item assigned. This should not happen.");
            }
        }

        // 렌더오브젝트를 설정합니다.
        private void SetRenderObject(RenderObject obj)
        {
            if (obj == null)
            {
                throw new Exception("RenderObject cannot be null.");
            }

            _renderObj = obj;
            _renderObj.disposeEvent += OnRenderObjectDisposed;
            _renderObj.MaterialChanged -= MaterialsCollectionChanged;
            _renderObj.MaterialChanged += MaterialsCollectionChanged;
            // The render object holds single delegates, so each assignment replaces the handler a
            // previous item left there.
            _renderObj.visibleCb = (bool visible) =>
            {
                _gameObject.SetActive(visible);
            };

            _renderObj.nameCb = (string name) =>
            {
                this._gameObject.name = name;
            };

            _renderObj.positionCb = (pos) =>
            {
                _gameObject.transform.localPosition = pos.Convert(true);
            };

            _renderObj.rotationCb = (rot) =>
            {
                _gameObject.transform.localRotation = rot.Convert(true);
            };

            _renderObj.scaleCb = (scale) =>
            {
                _gameObject.transform.localScale = scale.Convert(false);
            };

            _renderObj.parentCb = (parent, oldParent, prevPos, prevRot) =>
            {
                // A null parent, or a parent without a render item, falls back to the manager's
                // own transform.
                var parentItem = this.RenderManager.GetRenderItem(parent);
                var parentTransform = (parentItem == null
                    ? this.RenderManager.transform
                    : parentItem.Transform);
                try
                {
                    // false keeps the local position, rotation and scale, so the render object's
                    // local values stay valid under the new parent.
                    _gameObject.transform.SetParent(parentTransform, false);
                }
                catch (Exception e)
                {
                    // 탈옥을 하면, 부모 객체가 제거됩니다. 
                    // RenderObject를, oldParent(null은 가능) 로 설정합니다.
                    _renderObj.SetParent(oldParent, false, false);
                    // transform 정보를 원래대로 설정합니다.
                    _gameObject.transform.localPosition = prevPos.Convert(true);
                    _gameObject.transform.localRotation = prevRot.Convert(true);

                    Debug.LogError($"Error setting parent for RenderObject: {e.Message} \n {e}");
                }
            };

            _renderObj.layerCb = (layer) =>
            {
                _gameObject.layer = layer;
            };

            // 객체 정보 갱신
            this._gameObject.transform.localPosition = _renderObj.LocalPosition.Convert(true);
            this._gameObject.transform.localRotation = _renderObj.LocalRotation.Convert(true);
            this._gameObject.transform.localScale = _renderObj.LocalScale.Convert(false);
            this._gameObject.name = _renderObj.Name;
            this._gameObject.layer = _renderObj.Layer;
            this._gameObject.SetActive(_renderObj.Visible);
        }

        // 머티리얼 목록에 뭔가 변경이 일어남.
        // 각자 인터페이스에서 자유롭게 처리할 수 있도록 다른 함수를 호출.(DisplayObject 등.)
        private void MaterialsCollectionChanged(
            object sender, CollectionChangedEventArgs<MaterialObject> e)
        {
            OnMaterialChanged(sender, e);
        }

        /// <summary>
        /// Null means the item has no renderer for materials, and OnMaterialChanged then ignores
        /// every change.
        /// </summary>
        protected virtual Renderer GetRender()
        {
            return null;
        }


        protected virtual void OnMaterialChanged(
            object sender, CollectionChangedEventArgs<MaterialObject> e)
        {
            var render = GetRender();
            if (render == null)
            {
                return;
            }

            // Change kinds with no case here, such as ItemChanged, leave the renderer unchanged.
            switch (e.Action)
            {
                case CollectionChangeType.Add:
                    AddMaterials(render, e.NewItems, e.Indices);
                    break;
                case CollectionChangeType.Remove:
                    RemoveMaterials(render, e.OldItems, e.Indices);
                    break;
                case CollectionChangeType.Replace:
                    ReplaceMaterials(render, e.OldItems[0], e.NewItems[0], e.Indices[0]);
                    break;
                case CollectionChangeType.Reset:
                    ResetMaterials(render, sender as TalmeroObservableList<MaterialObject>);
                    break;
                case CollectionChangeType.Clear:
                    ClearMaterials(render);
                    break;
                default:
                    break;
            }
        }

        // Material이 최소 1개 이상 포함되어있다는 가정을 한 코드.
        // 0개일 수도 있으면, Material.none등을 활용해야지 nullarray를 적용하면 에러남.
        private void AddMaterials(
            Renderer render, IReadOnlyList<MaterialObject> mats, IReadOnlyList<int> indices)
        {
            // render의 머티리얼 목록을 가져옴.
            Material[] renderMats = render.sharedMaterials;
            // 기존 maximumMaterialCount보다 큰 수가 나올 일은 잘 없기 때문에, 5로 초기화
            const int maximumMaterialCount = 5;
            List<Material> newMats = new(maximumMaterialCount);

            // 이전 배열을 복사함.(null 제거)
            foreach (Material mat in renderMats)
            {
                if (mat != null)
                {
                    newMats.Add(mat);
                }
            }

            // 추가된 머티리얼들을 확인함.
            for (int i = 0; i < mats.Count; i++)
            {
                int index = indices[i];                                 // 머티리얼 슬롯의 인덱스
                // Each added MaterialObject must already have a binder in the provider, created
                // when MaterialHandler reported it. FindMaterial returns null otherwise.
                Material mat = MaterialProvider.FindMaterial(mats[i]).UnityMaterial;   // 추가된 머티리얼
                // Null slots were dropped above, so indices count only real materials. Example:
                // with [A, B], adding C at index 1 gives [A, C, B], and at index 5 or -1 it gives
                // [A, B, C].
                if (index >= newMats.Count || index < 0)
                {
                    newMats.Add(mat);
                }
                else
                {
                    newMats.Insert(index, mat);
                }
            }

            render.sharedMaterials = newMats.ToArray();
        }

        private void RemoveMaterials(
            Renderer render, IReadOnlyList<MaterialObject> mats, IReadOnlyList<int> indices)
        {
            // render의 머티리얼 목록을 가져옴.
            List<Material> list = new(render.sharedMaterials);
            // 제거된 머티리얼들을 확인함.
            foreach (MaterialObject matItem in mats)
            {
                // Removal goes by material identity rather than by slot. List.Remove drops the
                // first slot that holds that Unity material.
                MaterialBinder binder = MaterialProvider.FindMaterial(matItem);
                if (binder != null && list.Contains(binder.UnityMaterial))
                {
                    list.Remove(binder.UnityMaterial);
                }
            }

            render.sharedMaterials = list.ToArray();
        }

        private void ReplaceMaterials(
            Renderer render, MaterialObject prev, MaterialObject curr, int index)
        {
            Material[] mats = render.sharedMaterials;

            MaterialBinder prevBinder = MaterialProvider.FindMaterial(prev);
            MaterialBinder currBinder = MaterialProvider.FindMaterial(curr);
            // Swaps every slot that holds the old material, not only the slot at index. A match
            // anywhere else is logged.
            for (int i = 0; i < mats.Length; i++)
            {
                if (mats[i] == prevBinder.UnityMaterial)
                {
                    mats[i] = currBinder.UnityMaterial;
                    if (i != index)
                    {
                        TalmeroDebug.LogWarning(
                            $"RemoveMaterials: Material at index {i} " +
                            "replaced with " + currBinder.UnityMaterial.name + " " +
                            $"but index {index} was expected to be replaced.");
                    }
                }
            }
            render.sharedMaterials = mats;
        }

        private void ClearMaterials(Renderer render)
        {
            render.sharedMaterial = null;
        }

        /// <summary>
        /// Rebuilds the slots in the list's order and skips any material the provider has no binder
        /// for.
        /// </summary>
        private void ResetMaterials(Renderer render, TalmeroObservableList<MaterialObject> resetList)
        {
            List<Material> list = new();
            foreach (MaterialObject matItem in resetList)
            {
                MaterialBinder binder = MaterialProvider.FindMaterial(matItem);
                if (binder == null)
                {
                    continue;
                }
                list.Add(binder.UnityMaterial);
            }
            render.sharedMaterials = list.ToArray();
        }

        // 데이터 -> Unity 방향 파괴 (렌더오브젝트 파괴에서 넘어옴)
        private void OnRenderObjectDisposed(RenderObject disposedObj)
        {
            // 렌더오브젝트도 파괴됐으니, Unity에서 파괴. RenderObject에는 파괴 넘기지 않음.
            InternalDestroy(fromUnity: false, fromRenderObject: true);
        }

        // Unity -> 데이터 방향 파괴 (OnDestroy에서 진행됨)
        private void InternalDestroy(bool fromUnity, bool fromRenderObject = false)
        {
            // Runs once: any later call, from either direction, returns here.
            if (_isDestroying || _destroyed) return;
            // Set before anything else, so destroying the render object or Unity's OnDestroy
            // cannot re-enter while teardown runs.
            _isDestroying = true;

            try
            {
                // 이벤트 구독 해제 (재진입 루프 차단의 핵심)
                if (_renderObj != null)
                {
                    _renderObj.disposeEvent -= OnRenderObjectDisposed;
                    _renderObj.MaterialChanged -= MaterialsCollectionChanged;
                }

                // Runs while _renderObj and _gameObject are still set, so subclasses can detach
                // callbacks and free the objects they own.
                OnDestroyItem();

                // 호출 순서 정정: 본체 파괴 -> 메타 데이터 파괴
                if (!fromRenderObject && _renderObj != null && !_renderObj.Disposed)
                {
                    _renderObj.ClearCallbacks();
                    // Only the Unity-side path destroys the render object. When the call came from
                    // the render object, which is already being disposed, only the callbacks are
                    // cleared.
                    _renderObj.DestroyNode();
                }
                else if (_renderObj != null)
                {
                    _renderObj.ClearCallbacks();
                }

                // Releasing ownership turns the component's later OnDestroy into a no-op for this
                // item.
                _component?.ClearOwnerShip();

                if (!fromUnity && _gameObject != null)
                {
                    // Unity OnDestroy 중에 Destroy를 또 부르는 건 위험하지만, 
                    // 플래그 체크로 1회만 수행되므로 즉사는 면함.
                    UnityEngine.Object.Destroy(_gameObject);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error during destruction: {ex.Message}\n{ex}");
            }
            finally
            {
                // The finally block marks the item destroyed and drops its references even if a
                // step above threw, so teardown is never tried again.
                _destroyed = true;
                _gameObject = null;
                _component = null;
                _renderObj = null;
            }
        }

        // RenderItemComponent.OnDestroy에서 호출하는 진입점
        internal void OnDestroyCallback() => InternalDestroy(fromUnity: true, fromRenderObject: false);

        // 렌더 오브젝트에서 파괴 호출
        public void DestroyItem()
        {
            // Starts destruction from the data side. Once the item is destroyed, _renderObj is
            // null and this does nothing.
            _renderObj?.DestroyNode();
        }

        /// <summary>
        /// 파생 클래스에서 오브젝트를 파괴하는 경우 호출하는 함수입니다.
        /// this._renderObj.DestroyNode()보다 먼저 호출됩니다.
        /// </summary>
        protected abstract void OnDestroyItem();

        /// <summary>
        /// 게임오브젝트 생성시, 미리 생성한 객체가 없으면 이 함수를 호출합니다.
        /// </summary>
        protected abstract GameObject CreateBaseObject();

        /// <summary>
        /// The three hooks are called by RenderItemComponent from Unity's Start, Update and
        /// LateUpdate while it owns this item.
        /// </summary>
        internal virtual void Start()
        {
        }

        internal virtual void Update()
        {
        }

        internal virtual void LateUpdate()
        {
        }
    }
}
