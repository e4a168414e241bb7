using System.Windows;

namespace Examples_CSharpFramework;

/// <summary>
/// Логика взаимодействия для App.xaml
/// </summary>
public partial class App : Application{}
