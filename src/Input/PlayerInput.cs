/*
 * Builds an Input System action asset in code with one "UI" map of three keyboard buttons and
 * exposes them through the UIActions view. Each wrapper owns its own asset, so Enable, Disable and
 * Dispose touch only that instance's actions. After Dispose the asset is destroyed and the wrapper
 * cannot be used again.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The Input System wrapper generated from PlayerInput.inputactions (global namespace, so it
/// outranks the InputSystem PlayerInput component). Map "UI": Menu = Escape, ZoomIn = Z,
/// ZoomOut = X.
/// </summary>
public class PlayerInput : IDisposable
{
    private readonly InputActionAsset asset;
    private readonly InputActionMap m_UI;
    private readonly InputAction m_UI_Menu;
    private readonly InputAction m_UI_ZoomIn;
    private readonly InputAction m_UI_ZoomOut;

    public PlayerInput()
    {
        // The asset is created at runtime rather than loaded, so this wrapper owns it and destroys
        // it in Dispose.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        m_UI = asset.AddActionMap("UI");
        // Each action is a button with a single keyboard binding path. Rebinding means changing
        // the path string here.
        m_UI_Menu = m_UI.AddAction("Menu", InputActionType.Button, "<Keyboard>/escape");
        m_UI_ZoomIn = m_UI.AddAction("ZoomIn", InputActionType.Button, "<Keyboard>/z");
        m_UI_ZoomOut = m_UI.AddAction("ZoomOut", InputActionType.Button, "<Keyboard>/x");
    }

    /// <summary>
    /// Each read builds a new struct holding only the wrapper reference, so every copy points at
    /// the same actions.
    /// </summary>
    public UIActions UI => new UIActions(this);

    public void Enable() => asset.Enable();

    public void Disable() => asset.Disable();

    public void Dispose()
    {
        // The actions are disabled before the asset is destroyed, so they stop producing callbacks
        // first.
        asset.Disable();
        UnityEngine.Object.Destroy(asset);
    }

    public struct UIActions
    {
        private readonly PlayerInput m_Wrapper;

        public UIActions(PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction Menu => m_Wrapper.m_UI_Menu;
        public InputAction ZoomIn => m_Wrapper.m_UI_ZoomIn;
        public InputAction ZoomOut => m_Wrapper.m_UI_ZoomOut;

        /// <summary>
        /// This enables only the UI map. The wrapper's Enable enables the whole asset.
        /// </summary>
        public void Enable() => m_Wrapper.m_UI.Enable();

        public void Disable() => m_Wrapper.m_UI.Disable();
    }
}
