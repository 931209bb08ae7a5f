''' <summary>
''' Aspect subclass whose Before method prints the current join point's name.
''' </summary>
Public Class %CLASS%
    Inherits AspectLib.Aspect

    Public Sub Before()
        Console.WriteLine("Before " & currentJoinPoint.Name)
    End Sub
End Class
