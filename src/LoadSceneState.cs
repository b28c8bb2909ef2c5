using System;
using UnityEngine.SceneManagement;

// Loads a scene that is not a race track, then enters the state meant for it. While it runs, invitations wait
// (NetworkController.UpdateInvitation).
public class LoadSceneState : BaseGameState
{
    private string m_scene;
    private Type m_nextState;

    public void Load(string scene, Type nextState)
    {
        m_scene = scene;
        m_nextState = nextState;
        if (States.current == this)
            BeginLoad();
        else
            States.Change<LoadSceneState>();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        BeginLoad();
    }

    public override void OnExit()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        base.OnExit();
    }

    private void BeginLoad()
    {
        if (string.IsNullOrEmpty(m_scene))
        {
            Finish();
            return;
        }
        States.AboutToLoadLevel();
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.LoadScene(m_scene);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != m_scene)
            return;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        States.ClearMemory();
        Finish();
    }

    private void Finish()
    {
        m_scene = null;
        if (m_nextState != null)
            States.Change(m_nextState);
    }
}
