/*
 * Drives the book camera. Switching the view tweens the camera wrapper along an arc around a fixed
 * book centre. Each frame, smoothed accelerometer tilt and, in the front view, pointer drags
 * rotate a rotator transform. MoveCamera raises the cameraMoving counter for the length of its
 * tween, and while it is above zero tilt is zeroed and dragging is off. OnDisable stops this
 * object's tweens and clears the counter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using FlipBook;
using UnityEngine.Audio;
using BookPlayer;

namespace FlipBook
{
	public enum CameraView
	{
		Top = 0,
		Front,
		Initial
	}

	public class CameraControl : MonoBehaviour
	{
		private const float kAccelerometerMinStep = 0.02f;
		private const float kAccelerometerNoiseAttenuation = 3f;

		public bool accelerometerEnabled = true;
		public bool moveByHandEnabled = true;

		public Cover cover;
		public Transform cameraWrapper;
		public Transform cameraTransform;
		public Transform rotator;
		public Camera rayCamera;

		[System.NonSerialized]
		public Vector3 targetPosition = Vector3.zero;
		[System.NonSerialized]
		public Vector3 internalPosition = Vector3.zero;

		[System.NonSerialized]
		public Quaternion targetRotation = Quaternion.identity;
		[System.NonSerialized]
		public Quaternion internalRotation = Quaternion.identity;

		private Vector3 lookAt = new Vector3(0, 2f, -3.31f);
		private Vector3 cameraRotation = new Vector3(0, 0, 0);
		private Vector3 cameraTargetRotation = Vector3.zero;

		/// <summary>
		/// While above zero, drags neither start nor update, but any rotation already applied still
		/// decays.
		/// </summary>
		[System.NonSerialized]
		public int freezeMoveByHand = 0;

		private Vector3 targetAcc = Vector3.zero;
		private Vector3 currentAcc = Vector3.zero;
		[System.NonSerialized]
		public int cameraMoving = 0;

		private float accCurAngle = 0f;
		private float accTargetAngle = 0f;
		private float accelerationValue;
		private CameraView _cameraView;
		public CameraView cameraView {
			get {
				return _cameraView;
			}
			// Top and Front start a move, while Initial only records the view and turns on tighter
			// tilt clamps in Update. MoveCamera runs before the field changes, so it still sees
			// the previous view.
			set {
				if ( _cameraView == value ) {
					return;
				}
				if ( value == CameraView.Top ) {
					MoveCamera( new Vector3( 0, 71.7f , -2.9f ), new Vector3(0, 1.7f, -2.9f),0, 0 );
				} else if ( value == CameraView.Front ) {
					MoveCamera( new Vector3( 0, 35.4f , -69.2f ), new Vector3(0, 11.2f, -2.4f),20,1 );
				}
				_cameraView = value;
			}
		}

		List<RaycastResult> raycastResult = new List<RaycastResult>();
		private Vector3 rotDragPosition, dragOffset;
		private Vector3 pressCameraTargetRotation;
		bool isRotDrag = false;
		bool isRotDragging = false;
		void Awake() {
			// The backing field already defaults to Top, so this assignment takes the early return
			// and starts no move.
			cameraView = CameraView.Top;

			rayCamera.transparencySortMode = TransparencySortMode.Orthographic;
		}
		void Start()
		{
			var player = BookPlayer.Player.instance;
			if (player != null && player.qualityManager != null)
			{
				if (player.qualityManager.softParticlesEnabled)
				{
					rayCamera.depthTextureMode = DepthTextureMode.Depth;
				}
			}
		}
		void OnDisable() {
			Tween.Stop( this );
			cameraMoving = 0;
		}

		void Update()
		{
			if ( cameraMoving > 0 ) {
				if ( targetPosition != internalPosition ) {
					internalPosition = Vector3.Lerp( internalPosition, targetPosition, Mathf.Clamp01( Time.deltaTime * 10f ) );
					cameraTransform.position = internalPosition;
				}

				internalRotation = Quaternion.Lerp( internalRotation, targetRotation, Mathf.Clamp01( Time.deltaTime * 10f ) );
				cameraTransform.rotation = internalRotation;
			}

			if ( accelerometerEnabled && cameraMoving == 0 ) {
				for ( int i = 0; i < Input.accelerationEventCount; i++ ) {
					AccelerationEvent acc = Input.GetAccelerationEvent( i );
					// Device y drives pitch and device x drives yaw, both negated. Each event
					// pulls targetAcc about 7.7% toward the reading, which acts as a low-pass
					// filter.
					Vector3 tilt = new Vector3( -acc.acceleration.y, -acc.acceleration.x, acc.acceleration.z );
					targetAcc = Vector3.Lerp( targetAcc, tilt, 0.076730795f );
				}

				if ( cameraView == CameraView.Initial ) {
					targetAcc.x = Mathf.Clamp( targetAcc.x, -0.2f, 0.3f );
					targetAcc.y = Mathf.Clamp( targetAcc.y, -0.4f, 0.4f );
				}
			} else {
				// With tilt off or during a move the target drops to zero, so the camera eases
				// back to level.
				targetAcc = Vector3.zero;
			}

			// Changes whose summed x and y difference is under 0.01 are ignored, so tiny jitter
			// leaves currentAcc still.
			if ( Mathf.Abs( targetAcc.x - currentAcc.x ) + Mathf.Abs( targetAcc.y - currentAcc.y ) >= 0.01f ) {
				currentAcc = Vector3.Lerp( currentAcc, targetAcc, Mathf.Clamp01( Time.deltaTime * 5f ) );
			}

			accCurAngle += ( accTargetAngle - accCurAngle ) * Time.deltaTime * 2f;

			Vector3 accValue = currentAcc * accelerationValue;
			accValue *= accCurAngle;
			accValue.y *= 1.5f;
			// In Front view (angle 20, value 1), a currentAcc.x of 0.6 gives 12 and then -(12 -
			// 10) = -2. Anything under 0.5 comes out positive and is clamped to 0 below, so only
			// strong tilt pitches the camera. In Top view both factors are 0, so tilt adds
			// nothing.
			accValue.x = -( accValue.x - accCurAngle / 2 );

			Vector3 rot = new Vector3( Mathf.Clamp( cameraTargetRotation.x * accelerationValue + Mathf.Clamp( accValue.x, -13, 0 ), -15, 11.5f ), Mathf.Clamp( cameraTargetRotation.y * accelerationValue + accValue.y, -20, 20 ) );
			// Drag rotation decays toward zero at about three times per second, so the view
			// springs back after release.
			cameraTargetRotation -= cameraTargetRotation * Time.deltaTime * 3;

			cameraRotation += ( rot - cameraRotation ) * Mathf.Clamp01( Time.deltaTime * 25 );

			rotator.localEulerAngles = cameraRotation;
			Vector3 rotatorPosition = rotator.localPosition;
			// Keeps the pivot following a quarter of the cover's horizontal book centre.
			rotatorPosition.x = cover.bookCenter.x / 4f;
			rotator.localPosition = rotatorPosition;

			if ( moveByHandEnabled && cameraMoving == 0 && accelerometerEnabled && cameraView == CameraView.Front ) {

				if ( isRotDrag ) {
					if ( Input.GetMouseButtonUp( 0 ) || !Input.GetMouseButton( 0 ) ) {
						isRotDrag = false;
					}
				}

				if ( freezeMoveByHand <= 0 ) {
					if ( Input.GetMouseButton( 0 ) && isRotDrag ) {
						// The offset is in hundredths of screen width: 50 pixels on a 1000-pixel
						// screen gives 5. Rotation begins once the squared length passes 10 (about
						// 3.2) and then stays live for the rest of the drag.
						dragOffset = (100f * ( Input.mousePosition - rotDragPosition ) ) / Screen.width;

						if ( isRotDragging || dragOffset.sqrMagnitude > 10f ) {
							cameraTargetRotation = pressCameraTargetRotation + new Vector3( Mathf.Clamp( -dragOffset.y, -20, 25f ), Mathf.Clamp( dragOffset.x, -35f, 35f ) );
							isRotDragging = true;
						}
					} else if ( Input.GetMouseButtonDown( 0 ) && EventSystem.current != null && EventSystem.current.IsActive() ) {
						EventSystem.current.RaycastAll( new PointerEventData( EventSystem.current ) { position = Input.mousePosition }, raycastResult );
						for ( int i = 0; i < raycastResult.Count; i++ ) {
							// A press over an element on layer 10 starts no drag, and this return
							// also ends the whole Update early.
							if ( raycastResult[i].gameObject.layer == 10 ) {
								return;
							}
						}

						isRotDrag = true;
						isRotDragging = false;
						rotDragPosition = Input.mousePosition;
						// Later drag offsets are added to the rotation held at press time.
						pressCameraTargetRotation = cameraTargetRotation;
					}
				}
			} else {
				if ( isRotDrag ) {
					isRotDrag = false;
					isRotDragging = false;
					// Leaving the drag conditions drops the drag and its rotation at once.
					cameraTargetRotation = Vector3.zero;
				}
			}
		}

		private void MoveCamera( Vector3 targetPosition, Vector3 targetLookAt, float targetAccAngle, float targetAccelerationValue ) {
			// Orbit centre used only here, separate from cover.bookCenter.
			var bookCenter = new Vector3( 0, 3.75f, -1.7f );
			float currentDistance = Vector3.Distance( cameraWrapper.position, bookCenter );
			float targetDistance = Vector3.Distance( targetPosition, bookCenter );

			// Interpolating this y-z angle and the distance, rather than the position, swings the
			// wrapper along an arc around the book.
			float currentAngle = Mathf.Atan2( cameraWrapper.position.y - bookCenter.y, cameraWrapper.position.z - bookCenter.z );
			float targetAngle = Mathf.Atan2( targetPosition.y - bookCenter.y, targetPosition.z - bookCenter.z );

			float startAccelerationValue = accelerationValue;
			float startAccAngle = accTargetAngle;
			Vector3 startLookAt = lookAt;

			cameraMoving++;
			Tween.Value( _cameraView == CameraView.Top ? 0: 1, 0 )
			.OnUpdate( ( float f ) =>
			{
				accTargetAngle = Mathf.Lerp( startAccAngle, targetAccAngle, f );
				accCurAngle = Mathf.Lerp( accCurAngle, accTargetAngle, f );
				accelerationValue = Mathf.Lerp( startAccelerationValue, targetAccelerationValue, f );

				float distance = Mathf.Lerp( currentDistance, targetDistance, f );
				float angle = Mathf.Lerp( currentAngle, targetAngle, f );

				cameraWrapper.position = new Vector3(0, Mathf.Sin(angle) * distance, Mathf.Cos(angle) * distance) + bookCenter;
				lookAt = Vector3.Lerp( startLookAt, targetLookAt, f );
				cameraWrapper.LookAt( lookAt );

				// Keeps Update's smoothing targets equal to the tweened pose, so its lerp cannot
				// pull against the move.
				this.targetPosition = internalPosition = cameraTransform.position;
				targetRotation = internalRotation = cameraTransform.rotation;
			} )
			.Ease( Tween.Ease.easeInOutQuart ).Target( this ).OnComplete( () => {
				// The guard keeps the counter from going below zero if OnDisable cleared it first.
				if ( cameraMoving > 0 ) cameraMoving--; } )
			.Start();

		}
	}
}
