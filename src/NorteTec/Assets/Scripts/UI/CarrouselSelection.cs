/*
 * Moves a horizontal row of equal-width slots under a pointer drag. CreateSlots places
 * elementCount copies of a prefab SLOT_WIDTH apart under this transform. Each UpdateSelection call
 * advances the drag or glide by one frame, picks a slot on release, and exposes inputUp and
 * distToTarget. Slot n is centred when the row's x is -n * SLOT_WIDTH.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarrouselSelection : MonoBehaviour
{
	const float SLOT_WIDTH = 300f;
	const float GLIDE_SPEED = 10f;

	[HideInInspector]
	public int elementCount;
	[HideInInspector]
	public bool inputUp;
	[HideInInspector]
	public float distToTarget;

	int currentSlot;
	bool dragging;
	float dragStartX;
	float rowStartX;

	//---------------------------
	// the slots side by side, the row at the current one
	public List<RectTransform> CreateSlots(GameObject prefab)
	{
		List<RectTransform> slots = new List<RectTransform>(elementCount);
		for(int i = 0; i < elementCount; ++i)
		{
			RectTransform slot = ((GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity)).GetComponent<RectTransform>();
			slot.SetParent(transform);
			slot.localPosition = Vector3.right * i * SLOT_WIDTH;
			slots.Add(slot);
		}
		transform.localPosition = Vector3.right * SlotX(currentSlot);
		return slots;
	}

	//---------------------------
	public void SetCurrentSlot(int slot)
	{
		currentSlot = slot;
	}

	//---------------------------
	public int GetCurrentSlot()
	{
		return currentSlot;
	}

	//---------------------------
	// the row follows a drag; on release the slot nearest the centre is the current one,
	// and the row glides to it
	public void UpdateSelection()
	{
		Vector3 row = transform.localPosition;

		if(Input.GetMouseButtonDown(0))
		{
			dragging = true;
			inputUp = false;
			dragStartX = Input.mousePosition.x;
			rowStartX = row.x;
		}

		if(dragging)
		{
			row.x = rowStartX + Input.mousePosition.x - dragStartX;
			if(!Input.GetMouseButton(0))
			{
				dragging = false;
				inputUp = true;
				// Example: a release at row x = -460 gives 460 / 300 = 1.53, which rounds to slot
				// 2, because -600 is nearer than -300. The result is then clamped to
				// 0..elementCount-1.
				currentSlot = Mathf.RoundToInt(-row.x / SLOT_WIDTH);
				if(currentSlot < 0)
					currentSlot = 0;
				if(currentSlot > elementCount - 1)
					currentSlot = elementCount - 1;
			}
		}

		if(inputUp)
			row.x = Mathf.Lerp(row.x, SlotX(currentSlot), GLIDE_SPEED * Time.deltaTime);

		transform.localPosition = row;
		distToTarget = Mathf.Abs(row.x - SlotX(currentSlot));
	}

	float SlotX(int slot)
	{
		return -slot * SLOT_WIDTH;
	}
}
