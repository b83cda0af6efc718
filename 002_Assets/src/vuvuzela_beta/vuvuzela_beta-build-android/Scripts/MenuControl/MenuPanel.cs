/*
 * Base for menu panels that animate in and out. Enabling shows the panel and plays its sound; with
 * panelBlockInput set, it also pushes an input block named after the object and opens the dim
 * layer. Hiding leads, via the Animator or at once by SendMessage, to OnHide. The next Update then
 * calls OnHidden and deactivates the object, whose OnDisable pops the block. Accept and cancel
 * fire only after OnShow and before a hide starts.
 */
using UnityEngine;

public class MenuPanel : MonoBehaviour 
{
	public bool panelBlockInput = true;
	public string cancelAction = string.Empty;
	public string acceptAction = string.Empty;
	
	public AudioClip showPanelSound;

	protected Animator _anim;
	protected mUILayout menu_panel_layout;
	
	protected float orig_xlayout;

	protected bool is_showing;
	protected bool is_hiding;
	private bool can_disable_panel;
	
	public void OnEnable()
	{
		is_showing = false;
		is_hiding = false;
		can_disable_panel = false;
		
		// The layout and its original x offset are cached once, so x changes made while the panel
		// is visible are undone on each show and disable.
		if(!menu_panel_layout)
		{		
			menu_panel_layout = (transform.FindChild("menu_panel") ? transform.FindChild("menu_panel").GetComponent<mUILayout>() : null);
			if(menu_panel_layout)
				orig_xlayout = menu_panel_layout.offsetValue_x;
				
		}
		
		_anim = GetComponent<Animator>();
		
		ShowPanel();
		
		AudioManager.PlaySound(showPanelSound, false, "SFX");
		
		if(panelBlockInput)
		{
			InputTouchManager.PushLayerBlock(name);
			MainMenu.GoToMenu("Menu.DimLayer");
		}
	}
	
	public void OnDisable()
	{
		if(panelBlockInput)
		{
			InputTouchManager.PopLayerBlock(name);
			
			// The dim layer stays open while any other panel still holds a block.
			if(!InputTouchManager.HasLayerBlock())
				MainMenu.HideMenu("Menu.DimLayer");
		}
		
		if(_anim && menu_panel_layout)
		{
			menu_panel_layout.offsetValue_y = 3.88f;
			menu_panel_layout.offsetValue_x = orig_xlayout;
		}
	}
		
	public virtual void ShowPanel()
	{
		if(_anim)
		{
			if(menu_panel_layout)
			{
				menu_panel_layout.offsetValue_y = 3.88f;
				menu_panel_layout.offsetValue_x = orig_xlayout;
			}
			
			_anim.Play("base.show");
		}
		else
			SendMessage("OnShow");

	}
	
	public void OnShow()
	{
		is_showing = true;
	}
	
	public virtual void HidePanel()
	{
		is_hiding = true;
		
		if(_anim)
			_anim.Play("base.hide");
		else
			SendMessage("OnHide");
	}
	
	public void OnHide()
	{
		can_disable_panel = true;
		is_hiding = false;
	}
	
	public virtual void OnHidden()
	{
		
	}
	
	public void Update()
	{
		if(is_showing && !is_hiding)
		{
			// Action names are dispatched by SendMessage to this object's components; a missing
			// receiver is ignored.
			if(!string.IsNullOrEmpty(cancelAction) && InputTouchManager.GetButtonDown("menu_cancel"))
				SendMessage(cancelAction, null, SendMessageOptions.DontRequireReceiver);
			
			if(!string.IsNullOrEmpty(acceptAction) && InputTouchManager.GetButtonDown("menu_accept"))
				SendMessage(acceptAction, null, SendMessageOptions.DontRequireReceiver);
		}
		
		// OnHidden runs before deactivation so subclasses still work on a live object;
		// deactivating then triggers OnDisable.
		if(can_disable_panel) 
		{
			can_disable_panel = false;
			OnHidden();
			
			gameObject.SetActive(false);
			is_showing = false;
		}
		
	}
}
