/*
 * Runs ThreadFunction on a new thread, with start, finish and abort hooks for subclasses. Start
 * calls OnStart on the calling thread before launching Run; Run sets IsDone and clears IsRunning
 * when ThreadFunction returns. The caller polls Finish, which returns true once per completed run
 * and calls OnFinish there unless the job was aborted. Both status flags are read and written
 * under the m_Handle lock so the two threads see consistent values.
 */
using System;
using System.Threading;
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;

public class ThreadedJob
{
    private object m_Handle = new object();
    private System.Threading.Thread m_Thread;
    public bool IsDone
    {
        get
        {
            bool tmp;
            lock (m_Handle)
            {
                tmp = m_IsDone;
            }
            return tmp;
        }
        set
        {
            lock (m_Handle)
            {
                m_IsDone = value;
            }
        }
    }
    private bool m_IsDone = false;

    public bool IsRunning
    {
        get
        {
            bool tmp;
            lock (m_Handle)
            {
                tmp = m_IsRunning;
            }
            return tmp;
        }
        set
        {
            lock (m_Handle)
            {
                m_IsRunning = value;
            }
        }
    }
    private bool m_IsRunning=false;
    public virtual void Start()
    {
        // A second Start while a run is in progress is ignored.
        if (IsRunning)
            return;
        IsRunning = true;
        IsDone = false;
        isAborted=false;
        OnStart();
        m_Thread = new Thread(Run);
        m_Thread.Start();
    }
    public virtual void Abort()
    {
        isAborted=true;
        m_Thread.Abort();
        OnAbort();
        IsRunning = false;
    }
    private void Run()
    {
        ThreadFunction();
        IsDone = true;
        IsRunning = false;
    }
    protected virtual void ThreadFunction() { }
    protected virtual void OnStart() { }
    protected virtual void OnFinish() { }
    protected virtual void OnAbort() { }
    public virtual bool Finish()
    {
        if (IsDone)
        {
            if (!isAborted)
                OnFinish();
            // Clearing IsDone makes later calls return false until another run completes.
            IsDone = false;
            return true;
        }
        return false;
    }

    private bool isAborted=false;
}
