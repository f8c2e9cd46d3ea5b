global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Threading.Tasks;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Controls.Xaml;
