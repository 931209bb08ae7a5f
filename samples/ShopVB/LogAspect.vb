''' <summary>
''' Aspect whose Before method prints the join point's name, while After prints the name returned by
''' GetCurrentMethod.
''' </summary>
Public Class LogAspect
    Inherits AspectLib.Aspect

    Public Sub Before()
        Console.WriteLine("before " & currentJoinPoint.Name)
    End Sub

    Public Sub After()
        Console.WriteLine("after " & currentJoinPoint.GetCurrentMethod().Name)
    End Sub
End Class
