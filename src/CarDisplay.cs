/*
 * Runs the garage car picker. OnEnable shows either the cached vehicle or a one-shot
 * autoLoadCarID. setCar spawns a preview copy of that vehicle on the turntable, reads its unlock
 * and purchase state, and sets the play and buy controls. tick then runs every frame: it scales
 * the selector buttons, spins the turntable, keeps the car centred, places and aims the garage
 * camera, and eases the stat sliders toward the car's values. buttonPressed steps through cars
 * with wrap-around or hands the chosen car to mooPurchase.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarDisplay : MonoBehaviour{

	public Moo_Purchase mooPurchase;
	/// <summary>
	/// This index is used for dragButtons, GameManager.self.availableVehicles and IAB_Manager's
	/// ItemDetailsList, so those lists must line up entry for entry.
	/// </summary>
	public static int currentCarID = 0;
	public GameObject btn_play;
	public GameObject btn_buy;

	/// <summary>
	/// The value -1 means none. Any other value overrides the cached vehicle on the next OnEnable
	/// and is then reset to -1, so it applies once.
	/// </summary>
	public static int autoLoadCarID = -1;

	public UILabel txt_bought;
	public UILabel txt_unlocked;
	public UILabel txt_locked;

	public UISlider sliderSpeed;
	public UISlider sliderAccel;
	public UISlider sliderClimb;

	public ClickSendString buyButtonString;
	public UILabel infoLabel;

	public Transform spawnPoint;
	public Transform turntable;
	private GameObject previewCar;
	private Rigidbody cachedRigidBody;
	private Motorcycle_Controller cachedController;

	/// <summary>
	/// Each Actual value moves toward its Targ at a rate of 2 per second, and the sliders show the
	/// Actual value. Both start at the slider midpoint, 0.5.
	/// </summary>
	float sSpeedActual = 0.5f;
	float sSpeedTarg = 0.5f;
	
	float sAccelActual = 0.5f;
	float sAccelTarg = 0.5f;
	
	float sClimbActual = 0.5f;
	float sClimbTarg = 0.5f;

	public UICenterOnChild centerComponent;
	public List<GameObject> dragButtons;
	/// <summary>
	/// Buttons are scaled by their distance from the selected index: 0 gets the selected scale, 1
	/// the adjacent scale, 2 the middle scale, and any other distance the outer scale.
	/// </summary>
	public float selectedButtonScale = 1.1f;
	public float adjacentButtonScale = 0.88f;
	public float middleButtonScale = 0.8f;
	public float outerButtonScale = 0.74f;
	public float buttonScaleSpeed = 2.0f;

	private bool tweeningTurntable = false;
	private float turntableAngle = 0.0f;
	private float turntableTarg = 0.0f;
	/// <summary>
	/// setCar sets this flag, and the next LateUpdate centres the strip again and detaches the
	/// button anchors.
	/// </summary>
	private bool pendingSelection = false;
	/// <summary>
	/// Counts frames since the last setCar; the car is only snapped to the centre after two frames.
	/// </summary>
	private int turntableCount = 0;
	/// <summary>
	/// When false, locked cars show the locked text instead of the buy button.
	/// </summary>
	private static bool enableBilling = true;

	// Use this for initialization
	public void OnEnable () 
	{
		currentCarID = GameManager.cachedVehicleID;

		if(autoLoadCarID != -1)
		{
			int autoLoad = autoLoadCarID;
			autoLoadCarID = -1;

			currentCarID = autoLoad;
		}

		setCar(currentCarID);
	}
	
	// Update is called once per frame
	public void Update () 
	{
		tick();
	}
	public void LateUpdate()
	{
		if(pendingSelection)
		{
			pendingSelection = false;

			// This second CenterOn runs after the frame's layout, one frame after setCar's own
			// call. Afterwards every button's widget anchor is cleared.
			centerComponent.CenterOn(dragButtons[currentCarID].transform);
			
			for(int i = 0; i < dragButtons.Count; i++)
			{
				dragButtons[i].GetComponent<UIWidget>().SetAnchor(null);
				dragButtons[i].GetComponent<UIWidget>().ResetAnchors();
			}
		}
	}
	
	void checkConnections()
	{
		if(spawnPoint == null)
		{
			spawnPoint = GameObject.Find("named_turntable_spawnpoint").transform;
		}
		
		if(turntable == null)
		{
			turntable = GameObject.Find("named_turntable_parent").transform;
		}
	}
	
	public void tick()
	{
		// Nothing runs until setCar has made a preview car, because cachedController and
		// cachedRigidBody are only set there.
		if(previewCar != null)
		{
			for(int i = 0; i < dragButtons.Count; i++)
			{
				if(dragButtons[i] == null)
				{
					continue;
				}
				
				float currScale = dragButtons[i].transform.localScale.x;
				float scale = outerButtonScale;
				
				if(i == currentCarID)
				{
					scale = selectedButtonScale;
				}
				// The checks are mutually exclusive, so the order does not matter. With
				// currentCarID 3: button 3 gets 1.1, buttons 2 and 4 get 0.88, buttons 1 and 5 get
				// 0.8, and all others get 0.74.
				if(i == currentCarID + 1 || i == currentCarID - 1)
				{
					scale = adjacentButtonScale;
				}
				if(i == currentCarID + 2 || i == currentCarID - 2)
				{
					scale = middleButtonScale;
				}
				
				// Exponential ease: at 60 fps with speed 2, each frame closes about 3.3% of the
				// remaining gap.
				currScale += (scale - currScale) * Time.deltaTime * buttonScaleSpeed;
				
				if(!Mathf.Approximately(currScale, scale))
				{
					dragButtons[i].transform.localScale = Vector3.one * currScale;
				}
			}
			
			checkConnections();
			
			if(tweeningTurntable)
			{
				// When the angle is more than 180 degrees above the target, 360 is subtracted so
				// the tween turns the short way. For example, 350 with target 0 becomes -10 and
				// then eases up to 0.
				if(turntableAngle - turntableTarg > 180.0f)
				{
					turntableAngle -= 360.0f;
				}
				
				turntableAngle += (turntableTarg - turntableAngle) * Time.deltaTime * 4.28f;
				
				// The tween ends within 1 degree of the target; from then on the turntable spins
				// freely.
				if(Mathf.Abs(turntableAngle - turntableTarg) < 1.0f)
				{
					tweeningTurntable = false;
				}
			}
			if(!tweeningTurntable)
			{
				// Idle spin of 4.28 degrees per second.
				turntableAngle += 4.28f * Time.deltaTime;
			}
			
			turntable.localEulerAngles = Vector3.up * turntableAngle;
			
			turntableCount++;

			bool selectMode = true;

			// Check if we are at the right spot
			if(turntableCount > 2)
			{
				// In mobile mode, move the car to the center of the turntable constantly.
				if(selectMode)
				{

					// If the car drifts off the turntable centre in x or z, it is put back with
					// zero rotation. Only its vertical velocity is kept, so it can still settle
					// onto the turntable.
					if(previewCar.transform.localPosition.x != 0.0f || previewCar.transform.localPosition.z != 0.0f)
					{
						previewCar.transform.localPosition = new Vector3(0, previewCar.transform.localPosition.y, 0);
						previewCar.transform.localEulerAngles = Vector3.zero;
						previewCar.rigidbody.velocity = new Vector3(0, previewCar.rigidbody.velocity.y, 0);
					}
				}
				else
				{
					if (previewCar.transform.localPosition.x != 0.0f || previewCar.transform.localPosition.z != 0.0f)
					{
						previewCar.transform.localPosition = new Vector3(0, previewCar.transform.localPosition.y, 0);
						previewCar.transform.localEulerAngles = Vector3.zero;
					}
				}
			}
					
			// The camera keeps its horizontal bearing to the car but is placed at the controller's
			// garage distance and height. For example, distance 5 and height 2 put it 5 units out
			// horizontally and 2 units up.
			Vector3 camVector = GarageCamera.self.transform.position - cachedRigidBody.transform.position;
			camVector.y = 0.0f;
			
			float currentDistance = camVector.magnitude;
			float setDistance = cachedController._garageCameraDistance;
			
			currentDistance += (setDistance - currentDistance) * Time.deltaTime;

			GarageCamera.self.transform.position = cachedRigidBody.transform.position + camVector.normalized * setDistance + Vector3.up * cachedController._garageCameraHeight;
			
			sSpeedTarg = cachedController._garageSliderSpeed;
			sAccelTarg = cachedController._garageSliderAccel;
			sClimbTarg = cachedController._garageSliderTraction;
			
			sSpeedActual += (sSpeedTarg - sSpeedActual) * Time.deltaTime * 2.0f;
			sAccelActual += (sAccelTarg - sAccelActual) * Time.deltaTime * 2.0f;
			sClimbActual += (sClimbTarg - sClimbActual) * Time.deltaTime * 2.0f;
			
			sliderSpeed.value = sSpeedActual;
			
			sliderAccel.value = sAccelActual;
			
			sliderClimb.value = sClimbActual;			
			
			// The full look-at rotation is computed, the old rotation is restored, and then the
			// camera turns only part of the way (deltaTime × 4), so it swings smoothly.
			Quaternion startRotation = GarageCamera.self.transform.rotation;
			
			GarageCamera.self.transform.LookAt(spawnPoint.transform.position + Vector3.up * cachedController._garageCameraTargHeight);
			
			Quaternion lookRotation = GarageCamera.self.transform.rotation;
			GarageCamera.self.transform.rotation = startRotation;
			
			GarageCamera.self.transform.rotation = Quaternion.Lerp(startRotation, lookRotation, Time.deltaTime * 4.0f);
		}
	}
	
	public void setCar(int inCar)
	{
		checkConnections();
		
		turntableCount = 0;

        mooPurchase.setPanel(mooPurchase.sub_cars);
        
		// Destroy old vehicle
		if(previewCar != null)
		{
			// The old preview is destroyed immediately, so it is gone before the new one spawns on
			// the same point.
			DestroyImmediate(previewCar);
		}
		
		// Show new vehicle
		currentCarID = inCar;
		
		centerComponent.CenterOn(dragButtons[currentCarID].transform);	
		
		pendingSelection = true;

        previewCar = (GameObject)Instantiate(GameManager.self.availableVehicles[currentCarID]);

        // Set these to null so the car does not clone off of anything
        previewCar.transform.parent = null;

        // Now position it equal to where garage_spawnpoint is, aka spawnPoint
        previewCar.transform.position = spawnPoint.position;
        previewCar.transform.localScale = Vector3.one;
        previewCar.transform.rotation = spawnPoint.transform.rotation;

        // Now set these to the spawnPoints parent, aka turntable_parent
        previewCar.transform.parent = spawnPoint.transform.parent;

		// The ObjectHide component is removed from the preview copy before it is activated.
		DestroyImmediate(previewCar.GetComponent<ObjectHide>());

		previewCar.gameObject.SetActive(true);

		cachedController 	= previewCar.GetComponent<Motorcycle_Controller>();
		cachedRigidBody 	= previewCar.GetComponent<Rigidbody>();

		// Play is enabled when the car is either unlocked or bought. Car 0 hides all status labels
		// and the buy button. bought is tested before unlocked, so a car that is both shows the
		// bought text.
		bool unlocked = Instructor.carUnlocked(currentCarID);
		string productID = IAB_Manager.Instance.ItemDetailsList[currentCarID].ProductID;
		bool bought = IAB_Manager.CheckPurchase(productID);
		buyButtonString.myString = productID;
		
		// Instructor's message is the default. Bought or unlocked cars other than 0 replace it
		// with a green "Unlocked!", and locked cars with billing enabled get the buy hint
		// appended.
		infoLabel.text = Instructor.getErrorForCar(currentCarID);
		
		if(unlocked || bought)
		{
			btn_play.gameObject.SetActive(true);
		}
		else
		{
			btn_play.gameObject.SetActive(false);
		}
		
		if(currentCarID == 0)
		{
			btn_buy.gameObject.SetActive(false);
			txt_bought.gameObject.SetActive(false);
			txt_unlocked.gameObject.SetActive(false);
			txt_locked.gameObject.SetActive(false);
		}
		else if(bought)
		{
			btn_buy.gameObject.SetActive(false);
			txt_unlocked.gameObject.SetActive(false);
			txt_bought.gameObject.SetActive(true);
			txt_locked.gameObject.SetActive(false);
			
			infoLabel.text = TT.green("Unlocked!");
		}
		else if(unlocked)
		{
			btn_buy.gameObject.SetActive(false);
			txt_unlocked.gameObject.SetActive(true);
			txt_bought.gameObject.SetActive(false);
			txt_locked.gameObject.SetActive(false);

			infoLabel.text = TT.green("Unlocked!");
		}
		else
		{
			if(enableBilling)
			{
				txt_locked.gameObject.SetActive(false);
			}
			else
			{
				txt_locked.gameObject.SetActive(true);
			}

			btn_buy.gameObject.SetActive(enableBilling);
			txt_unlocked.gameObject.SetActive(false);
			txt_bought.gameObject.SetActive(false);
			
			if(enableBilling)
			{
				infoLabel.text += "\n(Or buy now!)";
			}
		}
		
		// Starts the turntable tween in tick toward turntableTarg.
		tweeningTurntable = true;
	}
	
	public void buttonPressed(string inString)
	{
        if(inString == "prev" || inString == "next")
        {
            // next gives current+1, and prev gives current-1 (through +1 then -2). With 5 buttons,
            // next from 4 wraps to 0 and prev from 0 wraps to 4.
            int toSet = currentCarID + 1;

            if(inString == "prev")
            {
                toSet -= 2;
            }

            if(toSet >= dragButtons.Count)
            {
                toSet = 0;
            }

            if(toSet < 0)
            {
                toSet = dragButtons.Count - 1;
            }

            setCar(toSet);
        }

		// prev and next match neither check below. back_normal reloads the cached vehicle, while
		// playCar loads the car on display.
		if(inString == "back_normal")
		{
			mooPurchase.loadCar(GameManager.cachedVehicleID, false);

			return;
		}

		if(inString == "playCar")
		{
			mooPurchase.loadCar (currentCarID, false);

			return;
		}
	}
}
