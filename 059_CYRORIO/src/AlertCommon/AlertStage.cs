namespace AlertCommon;

/// <summary>
/// 알림 진행 상태
/// </summary>
public enum AlertStage
{
    /// <summary>
    /// 알림 이전(초기값)
    /// </summary>
    NotAlert = 0,

    /// <summary>
    /// 지속시간 체크 중
    /// </summary>
    WaitDuration = 1,

    /// <summary>
    /// 알림 처리 진행 중
    /// </summary>
    Progress = 2,

    /// <summary>
    /// 예비용
    /// </summary>
    Reserv1 = 3,

    /// <summary>
    /// 알림 종료됨
    /// </summary>
    Closed = 4,

    /// <summary>Names the older alerts use: Start = NotAlert, Increasing = WaitDuration, Finish = Progress.</summary>
    Start = NotAlert,
    Increasing = WaitDuration,
    Finish = Progress,
}
