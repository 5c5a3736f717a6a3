/// <summary>
/// What UIController.ShowWindow runs once a window has finished growing.
/// </summary>
public delegate void Callback();
