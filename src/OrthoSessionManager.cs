/*
 * Keeps the app-wide list of open OrthoSession objects behind a singleton and raises events as
 * sessions enter and leave it. Every add method follows one path: reject a model whose data a
 * session already holds, build a session with a fresh RenderHandler, append it, then raise
 * SessionOpened. The clinic/patient adds first require the PMS API variant, and TryAddOmsSession
 * requires the OMS variant. Lookups read the list in insertion order, and the remove and
 * dispose-all methods dispose sessions before raising SessionClosed.
 */
using Localization;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;

using System;
using System.Collections.Generic;


public class OrthoSessionManager : SingletonBase<OrthoSessionManager>
{
    #region Field
    /// <summary>
    /// Sessions in the order they were added. Index 0 is the oldest one still held, because Add
    /// appends and Remove keeps the others in order.
    /// </summary>
    private List<OrthoSession> _sessions = new List<OrthoSession>();
    #endregion


    #region Action
    /// <summary>
    /// Raised after a session is appended, inside the add method's try block.
    /// </summary>
    public event Action<OrthoSession> SessionOpened;
    /// <summary>
    /// Raised after the session's Dispose, so handlers receive a session that is already disposed.
    /// </summary>
    public event Action<OrthoSession> SessionClosed;
    #endregion


    #region Property
    public bool IsEmpty => _sessions.Count == 0;
    #endregion


    #region Constructor
    /// <summary>
    /// Private, so other code cannot construct the manager directly.
    /// </summary>
    private OrthoSessionManager()
    {

    }
    #endregion


    #region Initialize
    protected override void Initialize()
    {

    }

    /// <summary>
    /// Adds a session that carries serialKey as its Key, with no API variant check. Example:
    /// calling it twice with the same model logs a warning and returns false the second time,
    /// because Find compares Data with ==. A different model with the same key is still accepted,
    /// because keys are not compared.
    /// </summary>
    public bool TryAddByName(string serialKey, SellafenOrthoData model)
    {
        // Find returns the first session whose Data equals model, or null, so a non-null result
        // means the model is already held.
        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed AddSerial :: The model is already registered.");
            return false;
        }

        // A null model fails inside the OrthoSession constructor when treatmentData is read, and
        // lands in this catch as false. An exception from a SessionOpened handler is also caught
        // here, but by then the session is already in the list, so false does not always mean
        // nothing was added.
        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), serialKey);

            // 리스트에 추가
            _sessions.Add(session);
            // Raised only after Add, so handlers already see the new session in the list.
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed AddSerial :: {e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clinic/patient sessions are allowed only in the PMS API variant; in any other
    /// variant nothing is added.
    /// </summary>
    public bool TryAddPmsSession(SellafenOrthoData model, string clinicKey, string patientKey)
    {
        // The variant check runs before the duplicate check, so in a non-PMS variant even a
        // duplicate model logs this error rather than the warning.
        if (ApiSettings.ApiVariant() != ApiVariant.PMS)
        {
            TalmeroDebug.LogError("SellafenOrthoModel :: Failed AddClinic :: clinic model is only support autoManaged mode");
            return false;
        }

        // Same duplicate rule as the key-based adds: the same Data means rejection, whatever the
        // clinic or patient keys are.
        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed AddClinic :: The model is already registered.");
            return false;
        }

        // The clinic key becomes the session's Name and the patient key its Code, which is the
        // field FindById compares.
        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), clinicKey, patientKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed AddClinic :: {e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same rule as TryAddPmsSession: PMS only, no duplicate data.
    /// </summary>
    public bool TryAddPmsSessionAlt(SellafenOrthoData model, string clinicKey, string patientKey)
    {
        // Same PMS-only gate as TryAddPmsSession. The session is built with clinicKey as Name and
        // patientKey as Code.
        if (ApiSettings.ApiVariant() != ApiVariant.PMS)
        {
            TalmeroDebug.LogError("SellafenOrthoModel :: Failed AddPatient :: patient model is only support autoManaged mode");
            return false;
        }

        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed AddPatient :: The model is already registered.");
            return false;
        }

        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), clinicKey, patientKey);

            // 리스트에 추가
            _sessions.Add(session);
            // As on every add path, handlers run after the append, so a throwing handler leaves
            // the session listed but returns false.
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed AddPatient :: {e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Key-based add with no variant check; same steps and results as TryAddByName.
    /// </summary>
    public bool TryAddByNameAlt(string serialKey, SellafenOrthoData model)
    {
        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed Add :: The model is already registered.");
            return false;
        }

        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), serialKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed Add :: {e}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same checks and steps as TryAddPmsSession.
    /// </summary>
    public bool TryAddPmsSessionSecond(SellafenOrthoData model, string clinicKey, string patientKey)
    {
        // Same PMS gate as TryAddPmsSession, with its log messages taken from EncodedStrings.
        if (ApiSettings.ApiVariant() != ApiVariant.PMS)
        {
            TalmeroDebug.LogError(EncodedStrings.GetString51());
            return false;
        }

        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString52());
            return false;
        }

        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), clinicKey, patientKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            // string.Format places the exception's text at any {0} placeholder in the format.
            TalmeroDebug.LogError(string.Format(EncodedStrings.GetString53(), e));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Key-based add without a variant check; its messages reuse the AddPatient wording.
    /// </summary>
    public bool TryAddByNameSecond(string serialKey, SellafenOrthoData model)
    {
        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed AddPatient :: The model is already registered.");
            return false;
        }

        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), serialKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed AddPatient :: {e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Key-based add without a variant check, logging through EncodedStrings.
    /// </summary>
    public bool TryAddByNameThird(string serialKey, SellafenOrthoData model)
    {
        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString58());
            return false;
        }

        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), serialKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError(string.Format(EncodedStrings.GetString59(), e));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same as TryAddPmsSession.
    /// </summary>
    public bool TryAddPmsSessionThird(SellafenOrthoData model, string clinicKey, string patientKey)
    {
        // PMS-only clinic/patient add. Apart from its messages, it follows TryAddPmsSession step
        // for step.
        if (ApiSettings.ApiVariant() != ApiVariant.PMS)
        {
            TalmeroDebug.LogError(EncodedStrings.GetString63());
            return false;
        }

        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString64());
            return false;
        }

        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), clinicKey, patientKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError(string.Format(EncodedStrings.GetString65(), e));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same as TryAddPmsSession.
    /// </summary>
    public bool TryAddPmsSessionFourth(SellafenOrthoData model, string clinicKey, string patientKey)
    {
        // Returns false in any variant other than PMS, when the model is already held, or when
        // construction or a handler throws. Otherwise it returns true.
        if (ApiSettings.ApiVariant() != ApiVariant.PMS)
        {
            TalmeroDebug.LogError(EncodedStrings.GetString66());
            return false;
        }

        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString67());
            return false;
        }

        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), clinicKey, patientKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError(string.Format(EncodedStrings.GetString68(), e));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Key-based sessions through this method are allowed only in the OMS API variant.
    /// </summary>
    public bool TryAddOmsSession(SellafenOrthoData model, string serialKey)
    {
        // Only the OMS variant passes. PMS or any other variant logs an error and returns false
        // before the duplicate check.
        if (ApiSettings.ApiVariant() != ApiVariant.OMS)
        {
            TalmeroDebug.LogError(EncodedStrings.GetString69());
            return false;
        }

        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed AddPatient :: The model is already registered.");
            return false;
        }

        // The session keeps serialKey as its Key; its Name and Code stay null.
        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), serialKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed AddPatient :: {e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Key-based add with no variant check, with the same outcomes as TryAddByName.
    /// </summary>
    public bool TryAddByNameFourth(string serialKey, SellafenOrthoData model)
    {
        if (_sessions.Find(a => a.Data == model) != null)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString76());
            return false;
        }

        try
        {
            // OrthoSession 생성
            OrthoSession session = new OrthoSession(model, new Talmero.Render.RenderHandler(), serialKey);

            // 리스트에 추가
            _sessions.Add(session);
            SessionOpened?.Invoke(session);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError(string.Format(EncodedStrings.GetString77(), e));
            return false;
        }

        return true;
    }

    /// <summary>
    /// 0번 코드(스택의 시작)의 모델 오브젝트를 찾아 반환합니다.<br/>
    /// 이 메서드를 호출했을 때 스택이 0개라면 경고를 출력합니다 (개발 용)
    /// </summary>
    public OrthoSession GetFirst()
    {
        // On an empty list, logs a warning and returns null instead of letting the index throw
        // ArgumentOutOfRangeException.
        if (_sessions.Count == 0)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed GetFirstObject :: The pool is empty.");
            return null;
        }

        // The oldest session still in the list. For example, after adding A then B and removing A,
        // this returns B.
        return _sessions[0];
    }

    /// <summary>
    /// Same result as GetFirst; only the warning text differs.
    /// </summary>
    public OrthoSession GetFirstAlt()
    {
        if (_sessions.Count == 0)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed CLINIC_Get :: The pool is empty.");
            return null;
        }

        return _sessions[0];
    }

    /// <summary>
    /// Returns the first session, or null with its own warning text.
    /// </summary>
    public OrthoSession GetFirstSecond()
    {
        if (_sessions.Count == 0)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed PATIENT_Get :: The pool is empty.");
            return null;
        }

        return _sessions[0];
    }

    /// <summary>
    /// Same as GetFirst, with the warning text from EncodedStrings.
    /// </summary>
    public OrthoSession GetFirstThird()
    {
        if (_sessions.Count == 0)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString78());
            return null;
        }

        return _sessions[0];
    }

    /// <summary>
    /// Same as GetFirst, with the warning text from EncodedStrings.
    /// </summary>
    public OrthoSession GetFirstFourth()
    {
        if (_sessions.Count == 0)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString79());
            return null;
        }

        return _sessions[0];
    }

    /// <summary>
    /// 모든 모델을 지웁니다.
    /// </summary>
    public void DisposeAll()
    {
        // Each session is disposed and then reported through SessionClosed. A handler must not add
        // or remove sessions here, because changing a List during foreach throws
        // InvalidOperationException. If any Dispose or handler throws, the loop stops and the list
        // is not cleared.
        foreach (var model in _sessions)
        {
            model.Dispose();
            SessionClosed?.Invoke(model);
        }

        // Cleared only after the loop, because removing items while enumerating would throw.
        _sessions.Clear();
    }

    /// <summary>
    /// 모든 모델을 지웁니다.
    /// </summary>
    public void DisposeAllAlt()
    {
        // Same steps as DisposeAll, with the same rule that handlers must leave the list unchanged
        // during the loop.
        foreach (var model in _sessions)
        {
            model.Dispose();
            SessionClosed?.Invoke(model);
        }

        _sessions.Clear();
    }

    /// <summary>
    /// 원하는 모델을 지웁니다.
    /// 물론 모델을 회수하는 건 아니기 때문에 실제로 모델 서버에서 데이터가 삭제되는 건 아닙니다.
    /// </summary>
    public bool RemoveSession(OrthoSession model)
    {
        // A null argument is rejected with a warning before anything is disposed.
        if (model == null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed Remove :: The model is null.");
            return false;
        }

        // Dispose runs before Remove and the event. List.Remove's result is not checked, so a
        // session that is not in the list is still disposed, reported through SessionClosed and
        // answered with true.
        try
        {
            // If Dispose throws, the session stays in the list and no SessionClosed is raised.
            model.Dispose();
            _sessions.Remove(model);
            SessionClosed?.Invoke(model);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed Remove :: {e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// 원하는 모델을 지웁니다.
    /// 물론 모델을 회수하는 건 아니기 때문에 실제로 모델 서버에서 데이터가 삭제되는 건 아닙니다.
    /// </summary>
    public bool RemoveSessionAlt(OrthoSession model)
    {
        // Same null check and steps as RemoveSession, with CLINIC_Remove messages.
        if (model == null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed CLINIC_Remove :: The model is null.");
            return false;
        }

        try
        {
            model.Dispose();
            _sessions.Remove(model);
            SessionClosed?.Invoke(model);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed CLINIC_Remove :: {e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// 원하는 모델을 지웁니다.
    /// 물론 모델을 회수하는 건 아니기 때문에 실제로 모델 서버에서 데이터가 삭제되는 건 아닙니다.
    /// </summary>
    public bool RemoveSessionSecond(OrthoSession model)
    {
        // Same null check and steps as RemoveSession, with PATIENT_Remove messages.
        if (model == null)
        {
            TalmeroDebug.LogWarning("SellafenOrthoModelPool :: Failed PATIENT_Remove :: The model is null.");
            return false;
        }

        try
        {
            model.Dispose();
            _sessions.Remove(model);
            SessionClosed?.Invoke(model);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError($"SellafenOrthoModelPool :: Failed PATIENT_Remove :: {e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same as RemoveSession, logging through EncodedStrings.
    /// </summary>
    public bool RemoveSessionThird(OrthoSession model)
    {
        if (model == null)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString72());
            return false;
        }

        try
        {
            model.Dispose();
            _sessions.Remove(model);
            SessionClosed?.Invoke(model);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError(string.Format(EncodedStrings.GetString73(), e));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false on null or on any exception from Dispose, Remove or a SessionClosed handler;
    /// otherwise true.
    /// </summary>
    public bool RemoveSessionFourth(OrthoSession model)
    {
        if (model == null)
        {
            TalmeroDebug.LogWarning(EncodedStrings.GetString74());
            return false;
        }

        try
        {
            model.Dispose();
            _sessions.Remove(model);
            SessionClosed?.Invoke(model);
        }
        catch (Exception e)
        {
            TalmeroDebug.LogError(string.Format(EncodedStrings.GetString75(), e));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Linear search that compares each session's Code with serialKey by string equality and
    /// returns the first match or null. Only clinic/patient sessions set Code, so key-based
    /// sessions match only a null argument.
    /// </summary>
    public OrthoSession FindById(string serialKey)
    {
        return _sessions.Find((a) =>
        {
            return a.Code == serialKey;
        });
    }

    /// <summary>
    /// Same lookup as FindById: the first session whose Code equals serialKey, or null.
    /// </summary>
    public OrthoSession FindByIdAlt(string serialKey)
    {
        return _sessions.Find((a) =>
        {
            return a.Code == serialKey;
        });
    }

    /// <summary>
    /// Also matches on Code, not Key, just as FindById does.
    /// </summary>
    public OrthoSession FindByIdSecond(string serialKey)
    {
        return _sessions.Find((a) =>
        {
            return a.Code == serialKey;
        });
    }

    #endregion

}
