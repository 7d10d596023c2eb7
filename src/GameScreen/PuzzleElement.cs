using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Collections.ObjectModel;

using Object = UnityEngine.Object;

namespace GameScreen
{
#if !UNITY_WEBPLAYER && !UNITY_WP8
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(GSTouchPerformer))]
#endif
	public class PuzzleElement : MonoBehaviour, GSTouchPerformer.IHandler, GSUtils.IRemovableItem
	{
		public interface IMessager
		{
			bool elementBegan(PuzzleElement element, GSTouch touch);
			void PuzzleElementMoved(PuzzleElement element, Vector2 touchOffset);
			void PuzzleElementEnded(PuzzleElement element, Vector2 touchOffset, float deltaTime);
		}

		public enum Rotation
		{
			Up = 1, Down, Left, Right,
		}

		// fields used in GSAutoPuzzle
		[NonSerialized] public int group_id;
		[NonSerialized] public int inGroupedCount = 1;
		[NonSerialized] public Vector2 positioned = Vector2.zero;
		[NonSerialized] public Rotation rotation = Rotation.Up;
        [NonSerialized] public Vector3 dragStartPosition;
		[NonSerialized] public bool isActiveTouchMoving;
		[NonSerialized] public bool isAnimating;
		[NonSerialized] public PuzzleElement relativeRotationElement;
		[NonSerialized] public bool isBordered;
		[NonSerialized] public bool inSelection;

		[NonSerialized] public GSScrollCtrl.Item scrollItem;
		[NonSerialized] public Vector2 scrollPushStartPosition = Vector2.zero;
		[NonSerialized] public Vector2 scrollPushEndPosition = Vector2.zero;
		[NonSerialized] public Vector2 scrollPosition = Vector2.zero;
		[NonSerialized] public float scrollTimeAnimated;
		[NonSerialized] public float scrollTimeAnimation;
		[NonSerialized] public Vector2[] scrollPushScale;
		
		[NonSerialized] private Vector2 _scale = Vector3.one;
		[NonSerialized] private int _xGrid = -1, _yGrid = -1;
		[NonSerialized] private Vector2 _maskOffset = Vector2.zero;
		[NonSerialized] private Vector3[] _originalVertices;
		private Vector2 _size = Vector2.zero;
		private bool _isVisible = true;
		private UGUIManager _uguiManager;

		public MeshRenderer accentRenderer;

		public int _tmpRemoveIndex { get; set; }
		public Vector2 scale 
		{
			get
			{
				return _scale;
			}
			set
			{
				_scale = value;
				Vector3[] v = new Vector3[_originalVertices.Length];
				for (uint i = 0; i < _originalVertices.Length; ++i)
				{
					v[i].x = _originalVertices[i].x * _scale.x;
					v[i].y = _originalVertices[i].y * _scale.y;
					v[i].z = _originalVertices[i].z;
				}
				_mesh.vertices = v;
			}
		}
		public int xGrid { get { return _xGrid; } }
		public int yGrid { get { return _yGrid; } }
		public Vector2 maskOffset 	{get{return _maskOffset;}}
		public Vector2 size 		{get{return _size;}}
		public Vector2 rotatedSize
		{
			get
			{
				switch (rotation)
				{
				case Rotation.Up:
				case Rotation.Down:
					return _size;

				case Rotation.Left:
				case Rotation.Right:
					return new Vector2(_size.y, _size.x);
				}

				return _size;
			}
		}
		public bool isVisible 	{get{return _isVisible;}}

		private float _animatedTime;
		private float _animationDuration;
		private IMessager _messager;
		private Mesh _mesh;
		
		private GSAction.FadeMesh _actionFadeOut;
		private GSAction.FadeMesh _actionFadeIn;
		private GSAction.Action _actionJoined;

		[NonSerialized] public bool flagSkip;
		[NonSerialized] public int flagSkipDistance;

		private GSTouchPerformer _touchPerformer;
		public GSTouchPerformer touchPerformer
		{
			get
			{
				if (_touchPerformer == null)
				{
					_touchPerformer = GetComponent<GSTouchPerformer>();
				}
				return _touchPerformer;	
			}
		}

		void OnDestroy()
		{
			if (_mesh != null)
				GSUtils.DestroyObject(_mesh);
		}

		public bool touchBegan(GSTouchPerformer touchPerformer, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted)
		{
			if(!_isVisible) return false;
			
			if (_uguiManager == null)
			{
				_uguiManager = FindObjectOfType<UGUIManager>();	
			}
			
			
			foreach (var gsTouchPerformer in casted)
			{
				if (gsTouchPerformer.gameObject.name == "bg")
				{
					return false;
				}
			}

			if (_uguiManager.IsAnyPopupActive())
			{
				return false;
			}
				
			return _messager.elementBegan(this, touch);
		}

		public void touchMoved(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
		{
			_messager.PuzzleElementMoved(this, touch.positionWorld() - touch.beganPositionWorld());
		}

		public void touchEnded(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
		{
			_messager.PuzzleElementEnded(this, touch.positionWorld() - touch.beganPositionWorld(), touch.deltaTime);
		}

		public void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, GSTouchPerformer.enTouchDuplicate mode, ref bool canDuplicate)
		{
			switch (mode)
			{
			case GSTouchPerformer.enTouchDuplicate.Same:
				canDuplicate = false;
				break;

			case GSTouchPerformer.enTouchDuplicate.Other:
				if (to == null)
				{
					canDuplicate = false;
				}
				break;
			}
		}
		
		public void updateScrollItemForAnimation()
		{
		    if (scrollItem != null)
		    {
		        scrollItem.allowAutoActivate = scrollTimeAnimated >= scrollTimeAnimation;
		    }
		}

        // utils
        public static Vector2 elementJoinDistance(PuzzleElement element, PuzzleElement elementTo, bool strong)
        {
			if (element.rotation != elementTo.rotation)
				Debug.LogWarning(string.Format("elementJoinDistance {0}[{1}] >> {2}[{3}]", 
					element.name, element.rotation, elementTo.name, elementTo.rotation));

			Vector2 v = Vector2.zero;

			if (strong)
			{
				v = rotateOffset(element.maskOffset - elementTo.maskOffset, element.rotation);
			}
			else
			{
				v = _rotateOffset(element.maskOffset - elementTo.maskOffset, element.transform.localEulerAngles.z);
			}

			return elementTo.positioned - element.positioned + v;
        }

        private static Vector2 _rotateOffset(Vector2 offset, float angle)
        {
            float Sin = Mathf.Sin(angle * Mathf.Deg2Rad);
            float Cos = Mathf.Cos(angle * Mathf.Deg2Rad);
            return new Vector2(Cos*offset.x - Sin*offset.y, Sin*offset.x + Cos*offset.y);
        }

        private static readonly int[] _dxlist = { -1, 0, 1, 0 };
        private static readonly int[] _dylist = { 0, 1, 0, -1 };

        public static Vector2 rotateOffset(Vector2 offset, Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Up:
                    return offset;

                case Rotation.Down:
                    return new Vector2(-offset.x, -offset.y);

                case Rotation.Left:
                    return new Vector2(-offset.y, offset.x);

                case Rotation.Right:
                    return new Vector2(offset.y, -offset.x);
            }
            return offset;
        }

        private static void _calculateBounds(Vector3[] list, out Vector2 minv, out Vector2 maxv)
		{
			minv = Vector2.zero;
			maxv = Vector2.zero;
			
			for (int i = 0; i < list.Length; ++i)
			{
				Vector2 v = list[i];
				if (i == 0)
				{
					minv = v;
					maxv = v;
					continue;
				}
				if (minv.x > v.x) minv.x = v.x;
				if (minv.y > v.y) minv.y = v.y;
				if (maxv.x < v.x) maxv.x = v.x;
				if (maxv.y < v.y) maxv.y = v.y;
			}
		}

		private static Vector2 _correctPosition(Vector2 position, ref Vector2 unc_minPositions, ref Vector2 unc_maxPositions, int l, int r, int t, int b, int w, int h)
		{		
			float kppm = MaskCollectionCorrection.kppm;
			return new Vector2((position.x - unc_minPositions.x) * (r - l) * kppm / (unc_maxPositions.x - unc_minPositions.x) + l * kppm - w * 0.5f * kppm,
							   (position.y - unc_minPositions.y) * (b - t) * kppm / (unc_maxPositions.y - unc_minPositions.y) + t * kppm - h * 0.5f * kppm);
		}

		public void initializeElement(int x, int y, tk2dSpriteDefinition definition, IMessager messager, out Texture2D maskTexture, out Bounds bounds, int l, int r, int t, int b, int w, int h)
		{
			_xGrid = x;
			_yGrid = y;

			_mesh = new Mesh();
			_mesh.hideFlags = HideFlags.HideAndDontSave;
			
			_mesh.name = gameObject.name = string.Format("Puzzle_{0}x{1}", _xGrid, _yGrid);
			
			GetComponent<MeshFilter>().mesh = _mesh;
			accentRenderer.GetComponent<MeshFilter>().mesh = _mesh;
			accentRenderer.gameObject.SetActive(false);

            Vector3[] positions = new Vector3[definition.positions.Length];
            Color[] meshColors = new Color[definition.positions.Length];

            Vector2[] uv2 = new Vector2[definition.positions.Length];

            Vector2 unc_minPositions, unc_maxPositions;
			_calculateBounds(definition.positions, out unc_minPositions, out unc_maxPositions);

            Vector2 unc_imageSize = new Vector2(w * MaskCollectionCorrection.kppm, h * MaskCollectionCorrection.kppm);
            Vector2 unc_correctionHalfSize = new Vector2(unc_imageSize.x * 0.5f, unc_imageSize.y * 0.5f);
			
            Vector2 minPositions =
				_correctPosition(unc_minPositions, ref unc_minPositions, ref unc_maxPositions, l, r, t, b, w, h);
			Vector2 maxPositions =
				_correctPosition(unc_maxPositions, ref unc_minPositions, ref unc_maxPositions, l, r, t, b, w, h);

            bounds = new Bounds();
            bounds.min = minPositions;
            bounds.max = maxPositions;

            Vector2 correction = Vector2.Lerp(minPositions, maxPositions, 0.5f);

		    this._maskOffset = correction;
            
			for (int i = 0; i < definition.positions.Length; i++)
			{
				Vector2 corrected = _correctPosition((Vector2)definition.positions[i], 
					ref unc_minPositions, ref unc_maxPositions, l, r, t, b, w, h);
                
                positions[i] = new Vector2((corrected.x - correction.x), (corrected.y - correction.y));
                meshColors[i] = new Color(0, 0, 0, 1);

		        uv2[i] = new Vector2(
                    (unc_correctionHalfSize.x + corrected.x) / unc_imageSize.x, 
                    (unc_correctionHalfSize.y + corrected.y) / unc_imageSize.y);
            }

			_originalVertices = positions;
            _mesh.vertices = positions;
            _mesh.uv = definition.uvs;
            _mesh.uv2 = uv2;
            _mesh.colors = meshColors;
            _mesh.triangles = definition.indices;
			_mesh.RecalculateBounds();
			_mesh.RecalculateNormals();

			maskTexture = (definition.materialInst.mainTexture as Texture2D);

			touchPerformer.boxSize = _size = new Vector2(maxPositions.x - minPositions.x, maxPositions.y - minPositions.y);
			touchPerformer.handler = this;

			_messager = messager;
			
			_actionFadeOut = new GSAction.FadeMesh(0.25f, 0, _mesh);
			_actionFadeIn = new GSAction.FadeMesh(0.25f, 1, _mesh);
		}

		public void startAnimation(bool animateJoined, float delay, float duration)
		{
			if (animateJoined && flagSkipDistance > 0)
			{
				_actionJoined = new GSAction.Sequence(
				new GSAction.Delay(delay + duration + (flagSkipDistance - 1) * 0.05f),
				new GSAction.Delegate(0.15f,
					delegate(GSAction.Delegate action, GameObject target)
					{
						if (_mesh != null)
						{
							float alpha = action.time01 * Mathf.LerpUnclamped(0.35f, 0.25f, flagSkipDistance - 1);
							Color[] meshColors = _mesh.colors;
							for (int i = 0; i < meshColors.Length; ++i) meshColors[i].r = alpha;
							_mesh.colors = meshColors;
						}
					}),
				new GSAction.Delegate(0.15f,
					delegate(GSAction.Delegate action, GameObject target)
					{
						if (_mesh != null)
						{
							float alpha = (1.0f - action.time01) * Mathf.LerpUnclamped(0.35f, 0.25f, flagSkipDistance - 1);
							Color[] meshColors = _mesh.colors;
							for (int i = 0; i < meshColors.Length; ++i) meshColors[i].r = alpha;
							_mesh.colors = meshColors;
						}
					})
				);
			
				_actionJoined.reinit();
			}
			
			if (isAnimating)
				return;
			
			_animatedTime = -delay;
			isAnimating = true;
			_animationDuration = duration;
		}
		
		public void updateAnimation()
		{
			if (isAnimating)
			{
				float t0 = (_animatedTime < 0 ? 0 : _animatedTime) / _animationDuration;
				
				_animatedTime += Time.deltaTime;
				
				float time = 0; // progress [0.0 .. 1.0]
				
				if (_animatedTime >= _animationDuration)
				{
					time = 1;
					isAnimating = false;
				}
				else if (_animatedTime <= 0)
				{
					time = 0;
				}
				else
				{	
					time = _animatedTime / _animationDuration;
				}
				
				if (relativeRotationElement == null || relativeRotationElement == this)
				{
					float	angle0 = transform.localEulerAngles.z,
							angle1 = rotationAngle;
					
					if (GSUtils.normalizeAngle(angle1 - angle0, -180f, +180f) < 0)
					{
						angle1 = GSUtils.normalizeAngle(angle1, angle0 - 180, angle0);
					}
					else
					{
						angle1 = GSUtils.normalizeAngle(angle1, angle0, angle0 + 180);
					}
					
					transform.localEulerAngles = new Vector3(0, 0, angle1 - (angle1 - angle0) / (1 - t0) * (1 - time));
					
					var pos = positioned - (positioned - (Vector2)transform.localPosition) / (1 - t0) * (1 - time);
					transform.localPosition = new Vector3(pos.x, pos.y, transform.localPosition.z);
				}
				else
				{
					transform.localEulerAngles = relativeRotationElement.transform.localEulerAngles;
					var pos = (Vector2)relativeRotationElement.transform.localPosition +
								_rotateOffset(maskOffset - relativeRotationElement.maskOffset, relativeRotationElement.transform.localEulerAngles.z);
					transform.localPosition = new Vector3(pos.x, pos.y, transform.localPosition.z);
				}
				
				if (!isAnimating)
				{
					relativeRotationElement = null;
				}
		 	}
			
			if (_mesh != null)
			{
				_actionFadeOut.process(null, Time.deltaTime);	
				_actionFadeIn.process(null, Time.deltaTime);
				if (_actionJoined != null)
					_actionJoined.process(null, Time.deltaTime);
			}

			if (group_id < 0)
			{
				if (scrollTimeAnimated < scrollTimeAnimation)
				{
					scrollTimeAnimated += Time.deltaTime;

				    Vector2 endPosition;
					if (scrollTimeAnimated >= scrollTimeAnimation)
					{
						scrollTimeAnimated = scrollTimeAnimation;
                        updateScrollItemForAnimation();

                        endPosition = scrollPosition;
					}
					else
					{
                        endPosition = scrollPushEndPosition;
					}

                    Vector3 p = Vector2.Lerp(scrollPushStartPosition, endPosition, scrollTimeAnimated / scrollTimeAnimation);
                    p.z = -0.2f;
                    transform.localPosition = p;

					if (scrollPushScale != null && scrollPushScale.Length == 2)
					{
						scale = Vector2.Lerp(scrollPushScale[0], scrollPushScale[1], scrollTimeAnimated / scrollTimeAnimation);
					}
				}
			}

		}
		
		public void fadeOut(float duration)
		{
			_isVisible = false;
			GSTouchManager.shared.cancelTouches(null, this);
			
			_actionFadeOut.reinit();
			_actionFadeIn.cancel();
			_actionFadeOut.setDuration(duration);
		}

		public void fadeIn(float duration)
		{
			_isVisible = true;

			_actionFadeIn.reinit();
			_actionFadeOut.cancel();
			_actionFadeIn.setDuration(duration);
		}

		public float rotationAngle
		{
			get
			{
				switch (rotation)
				{
				case Rotation.Up:
					return 0;
				case Rotation.Down:
					return 180;
				case Rotation.Left:
					return 90;
				case Rotation.Right:
					return 270;
				}

				return 0;
			}
		}

		public bool isConnectableTo(PuzzleElement element)
		{
			for (int i = 0; i < 4; ++i)
			{
				if (xGrid == element.xGrid + _dxlist[i] && 
					yGrid == element.yGrid + _dylist[i])
				{
					return true;
				}
			}

			return false;
		}

	}    
}
