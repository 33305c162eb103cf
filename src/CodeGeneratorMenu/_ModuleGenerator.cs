/*
 * Holds the inputs and text templates of a code generator: small data classes for parent/child
 * links and columns, and static strings with XAML input controls, an Entity Framework Core
 * model-builder block, and copy/paste command handlers in both C# and Visual Basic. The templates
 * contain tokens of the form %_NAME%, such as %_NomTable%, %_CODE%, %_FIELD% and
 * %_ModelProperties%, plus one {0} format item. No code here substitutes them, and the classes
 * keep no state beyond their fields. Inside the verbatim @"" strings each doubled quote "" yields
 * one quote character in the emitted text.
 */
using System;
namespace CodeGeneratorMenu
{
    /// <summary>
    /// A plain bag of six settable values. It has the same members as BindingItem, but the two are
    /// separate types and neither converts to the other.
    /// </summary>
    public class ModelBuilderItem
    {
        public String PrntLnk { get; set; }
        public String PrntId { get; set; }
        public String ChildId { get; set; }
        public int  PKeyCount { get; set; }
        public String LFld { get; set; }
        public String RFld { get; set; }
    }
    /// <summary>
    /// Same six properties as ModelBuilderItem, declared separately, so an instance of one cannot
    /// be passed where the other is expected.
    /// </summary>
    public class BindingItem
    {
        public String PrntLnk { get; set; }
        public String PrntId { get; set; }
        public String ChildId { get; set; }
        public int PKeyCount { get; set; }
        public String LFld { get; set; }
        public String RFld { get; set; }
    }
    /// <summary>
    /// Wraps a single string property, field, and has no other members or behaviour.
    /// </summary>
    public class NullableProperties
    {
        public String field { get; set; }
    }

    public static class mByDefault
    {
        /// <summary>
        /// With String.Format, the {0} item takes its argument as-is. For example,
        /// String.Format(ValbyDefaut, "getdate()") gives "
        /// propertyBuilder.HasDefaultValueSql(getdate());", so an argument meant as a string
        /// literal must bring its own quotes.
        /// </summary>
        public static String ValbyDefaut = @" propertyBuilder.HasDefaultValueSql({0});";
    }
    /// <summary>
    /// Type keywords held as static fields rather than const, so they are read at run time and can
    /// be reassigned.
    /// </summary>
    public static class PropertyType
    {
        public static String Long = "long";
        public static String Decimal = "decimal";
        public static String Int = "int";
        public static String String = "string";
        public static String DateTime = "DateTime";
        public static String Bool = "bool";
    }

    /// <summary>
    /// Size is text rather than a number, so any numeric use of it requires parsing first.
    /// </summary>
    public class Column
    {
        public string Name { get; set; }
        public string PropertyType { get; set; }
        public string Size { get; set; }
    }

    /// <summary>
    /// XAML snippets, one per kind of input, each a Grid holding a caption and an editor placed by
    /// fixed margins. Normal and Lookup bind to ID and use the table token %_NomTable%, while the
    /// others bind to and are named after the field token %_CODE%.
    /// </summary>
    public class TextInputType
    {
        /// <summary>
        /// The token is followed directly by _id, so a table named X gives the element name X_id.
        /// The TwoWay binding on ID reports both validation errors and exceptions.
        /// </summary>
        public static String Normal = @"                       
 <Grid>
    <TextBox x:Name=""%_NomTable%_id"" Height=""25"" Margin=""164,139,309,0"" TextWrapping=""Wrap"" VerticalAlignment=""Top"" Text=""{Binding ID, Mode=TwoWay, NotifyOnValidationError=true, ValidatesOnExceptions=true}"" Padding=""1, 3, 1, 1"" TabIndex=""0""/>
    <TextBlock HorizontalAlignment=""Left"" Margin=""69,142,0,0"" TextWrapping=""Wrap"" Text=""ID"" VerticalAlignment=""Top"" Foreground=""Maroon""/>
</Grid>
";

        /// <summary>
        /// A DevExpress LookUpEdit that shows each item's Name and holds its Id, with items bound
        /// to Look followed by the table name. Its binding to ID is OneWay, so choosing an item
        /// does not write back through that binding.
        /// </summary>
        public static String Lookup = @"                       
 <Grid>
                <Label Content=""*ID"" Foreground=""#FF2A12DA"" FontSize=""11"" Height=""25"" Margin=""-195,0,462,0"" FontFamily=""Consolas"" FontWeight=""Bold""/>
                <dxe:LookUpEdit  Text=""{Binding ID, Mode=OneWay,NotifyOnSourceUpdated=True, NotifyOnTargetUpdated=True}""
                        IsTextEditable=""True"" AutoWidth=""True"" ValidateOnTextInput=""True"" 
                        DisplayMember=""Name"" ValueMember=""Id"" ItemsSource=""{Binding Look%_NomTable%}"" Height=""25"" Margin=""177,0,298,0"" FontFamily=""Consolas""/>
</Grid>
";
        /// <summary>
        /// Returns a TextBox named TB%_CODE%, bound TwoWay to %_CODE%, next to a Label captioned
        /// with the same token.
        /// </summary>
        public static String Decimal(Int32 P, int D)
        {
            return @"                       
 <Grid>
        <TextBox x:Name=""TB%_CODE%"" Text=""{Binding %_CODE%, Mode=TwoWay, NotifyOnValidationError=true, ValidatesOnExceptions=true}"" FontFamily=""Consolas"" Height=""25"" Margin=""174,0,319,0""/>
    <Label VerticalAlignment=""Center"" Content=""%_CODE%"" FontFamily=""Consolas"" Margin=""23,3,444,3""/>
</Grid>
";
        }
        /// <summary>
        /// The same TextBox as Decimal plus a watermark. The VisualBrush W0, declared in the
        /// TextBox's own resources, draws an orange-underlined hint. The style trigger applies it
        /// as Background only while Text is the empty string, so the hint disappears as soon as
        /// anything is typed.
        /// </summary>
        public static String _Int = @"                       
 <Grid>
        <TextBox x:Name=""TB%_CODE%"" Text=""{Binding %_CODE%, Mode=TwoWay, NotifyOnValidationError=true, ValidatesOnExceptions=true}"" FontFamily=""Consolas"" Height=""25"" Margin=""174,0,319,0"">
            <TextBox.Resources>
                <VisualBrush x:Key=""W0"" AlignmentX=""Left"" AlignmentY=""Bottom"" Stretch=""None"" TileMode=""Tile"" Viewport=""0,0,200,25"" ViewportUnits=""Absolute"">
                    <VisualBrush.Visual>
                        <Border BorderBrush=""Orange"" BorderThickness=""0,0,0,1"" Width=""200"" Height=""25"">
                            <TextBlock Text=""Entrer un Ènumerique"" Foreground=""Black"" FontFamily=""Consolas"" FontStyle=""Italic"" FontSize=""13"" FontWeight=""Regular"" Margin=""3, -1, 0,0""/>
                        </Border>
                    </VisualBrush.Visual>
                </VisualBrush>
            </TextBox.Resources>
            <TextBox.Style>
                <Style TargetType=""TextBox"">
                    <Style.Triggers>
                        <Trigger Property=""Text"" Value="""">
                            <Setter Property=""Background"" Value=""{StaticResource W0}""/>
                        </Trigger>
                    </Style.Triggers>
                </Style>
            </TextBox.Style>
        </TextBox>
    <Label VerticalAlignment=""Center"" Content=""%_CODE%"" FontFamily=""Consolas"" Margin=""23,3,444,3""/>
</Grid>
";
        /// <summary>
        /// The DatePicker wires LostKeyboardFocus to TB%_CODE%_LostKeyboardFocus, so the
        /// code-behind paired with this XAML must declare a handler with exactly that name or the
        /// XAML will not compile. UpdateSourceTrigger=PropertyChanged pushes each date change to
        /// the source at once.
        /// </summary>
        public static String DateTime = @"                       
 <Grid>
        <StackPanel Margin=""89,0,417,0"" Orientation=""Horizontal"" HorizontalAlignment=""Left"" VerticalAlignment=""Center"" >
       <!-- MinWidth=""100"" -->  
            <DatePicker x:Name=""TB%_CODE%"" SelectedDate=""{Binding  %_CODE%, IsAsync=True, Mode=TwoWay, ValidatesOnDataErrors=True, ValidatesOnExceptions=True, NotifyOnValidationError=True,UpdateSourceTrigger=PropertyChanged}"" LostKeyboardFocus=""TB%_CODE%_LostKeyboardFocus""  />
            <Label Width=""220"" Content="""" ContentStringFormat=""DD, d MMMM yyyy""/>   
        </StackPanel>

    <Label VerticalAlignment=""Center"" Content=""%_CODE%"" FontFamily=""Consolas"" Margin=""0,4,538,6""/>
</Grid>
";
        /// <summary>
        /// The CheckBox uses UpdateSourceTrigger=PropertyChanged, so each tick updates the bound
        /// value immediately instead of on focus loss.
        /// </summary>
        public static String Bool = @"                       
 <Grid>
       <Label VerticalAlignment=""Center"" Content=""%_CODE%"" FontFamily=""Consolas""  Width=""130"" Margin=""91,4,256,4""/>
        <CheckBox  IsChecked=""{Binding %_CODE%, UpdateSourceTrigger=PropertyChanged, Mode=TwoWay, NotifyOnValidationError=true, ValidatesOnDataErrors=True, ValidatesOnExceptions=True}"" Margin=""355,4,10,4"" Height=""auto"" Content="""" FontFamily=""Consolas""/>
</Grid>
";


        /// <summary>
        /// CharacterCasing=Upper turns typed letters to upper case. The caption Label is collapsed,
        /// so only the watermark Entrer %_CODE% names the field, and only while it is empty.
        /// </summary>
        public static String Varchar = @"                                 
<Grid>
     <Label Visibility=""Collapsed"" VerticalAlignment=""Center"" Content=""%_CODE%"" FontFamily=""Consolas"" Height=""25"" Margin=""-93,0,638,2"" IsEnabled=""False"" FontWeight=""Bold""/>
        <TextBox x:Name=""TB%_CODE%"" Text=""{Binding %_CODE%, Mode=TwoWay}"" Height=""25"" CharacterCasing=""Upper"" Padding=""3,3,3,3"" FontFamily=""Consolas"" FontSize=""11"" Margin=""177,0,293,0"">
            <TextBox.Resources>
                <VisualBrush x:Key=""W0"" AlignmentX=""Left"" AlignmentY=""Bottom"" Stretch=""None"" TileMode=""Tile"" Viewport=""0,0,200,25"" ViewportUnits=""Absolute"" >
                    <VisualBrush.Visual>
                        <Border BorderBrush=""Orange"" BorderThickness=""0,0,0,1"" Width=""200"" Height=""25"">
                            <TextBlock Text=""Entrer %_CODE%"" Foreground=""Black"" FontFamily=""Consolas"" FontStyle=""Italic"" FontSize=""13"" FontWeight=""Regular"" Margin=""3, -1, 0, 0""/>
                        </Border>
                    </VisualBrush.Visual>
                </VisualBrush>
            </TextBox.Resources>
            <TextBox.Style>
                <Style TargetType=""TextBox"">
                    <Style.Triggers>
                        <Trigger Property=""Text"" Value="""">
                            <Setter Property=""Background"" Value=""{StaticResource W0}""/>
                        </Trigger>
                    </Style.Triggers>
                </Style>
            </TextBox.Style>
        </TextBox>
</Grid>
";
    }

    /// <summary>
    /// CommandBinding names four handlers that CommandBindingCodeCS and CommandBindingCodeVB both
    /// define. The XAML block therefore only compiles when it is emitted together with one of them.
    /// </summary>
    public static class mScripts
    {
        /// <summary>
        /// Fluent configuration for one table. It maps the entity to the table of the same name and
        /// adds a unique index AK_ plus table name over the parent and child link fields. It ties
        /// the entity to its parent through %_LinkingFldParent%, used as both principal and foreign
        /// key, with DeleteBehavior.Restrict so a parent with children is not cascade-deleted.
        /// Prefixing the local variable with the table name lets several blocks share one method.
        /// When GetDataSourceName returns anything other than the compared literal, rowid, rowguid
        /// and TimeStamps become optional. Per-property lines go in %_ModelProperties%.
        /// </summary>
        public static String ModelBuilderScript = @"                                       
 builder.Entity<%_NomTable%>(entity =>
                        {
                            entity.ToTable(""%_NomTable%"");

                            entity.HasIndex(e => new { e.%_LinkingFldParent%, e.%_LinkingFldChild% }, ""AK_%_NomTable%"")
                                .IsUnique();

                            entity.HasOne(d => d.%_ParentTable%)
                                .WithMany(p => p.%_childtablenames%)
                                .HasPrincipalKey(p => new{ p.%_LinkingFldParent%})
                                .HasForeignKey(d => new { d.%_LinkingFldParent%})
                                .OnDelete(DeleteBehavior.Restrict);

                        string %_NomTable%DataSourceName = entity.Metadata.GetDataSourceName();
                        if( %_NomTable%DataSourceName != ""dataslqserv"")
                        {
                            entity.Property(e => e.rowid).IsRequired(false);
                            entity.Property(e => e.rowguid).IsRequired(false);
                            entity.Property(e => e.TimeStamps).IsRequired(false);
                        }


%_ModelProperties%                       

                        });
";
        /// <summary>
        /// A hidden, disabled TextBox for the primary key, bound TwoWay with
        /// UpdateSourceTrigger=PropertyChanged. The key stays bound to the view although the user
        /// can neither see nor edit it.
        /// </summary>
        public static String IDBinding = @"                       
   <TextBox x:Name=""TB%_PrimaryKeyFld%"" Text=""{Binding %_PrimaryKeyFld%, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged, NotifyOnValidationError=true, ValidatesOnExceptions=true}"" HorizontalAlignment=""Left"" Height=""25"" VerticalAlignment=""Top"" Width=""91""  FontFamily=""Consolas"" FontSize=""12"" HorizontalContentAlignment=""Center"" Background=""#FFF0F0F0"" IsEnabled=""False"" FontStyle=""Italic"" FontWeight=""Bold"" Visibility=""Hidden""/>\n";
        /// <summary>
        /// The same upper-case, watermarked TextBox as TextInputType.Varchar, but keyed on
        /// %_FIELD%, with a fixed width of 300 and no Grid or Label around it.
        /// </summary>
        public static String VarcharBinding = @"                                 
        <TextBox x:Name=""TB%_FIELD%"" Text=""{Binding %_FIELD%, Mode=TwoWay}"" Width=""300"" Height=""25"" CharacterCasing=""Upper"" Padding=""3,3,3,3"" FontFamily=""Consolas"" FontSize=""11"">
            <TextBox.Resources>
                <VisualBrush x:Key=""W0"" AlignmentX=""Left"" AlignmentY=""Bottom"" Stretch=""None"" TileMode=""Tile"" Viewport=""0,0,200,25"" ViewportUnits=""Absolute"" >
                    <VisualBrush.Visual>
                        <Border BorderBrush=""Orange"" BorderThickness=""0,0,0,1"" Width=""200"" Height=""25"">
                            <TextBlock Text=""Entrer %_FIELD%"" Foreground=""Black"" FontFamily=""Consolas"" FontStyle=""Italic"" FontSize=""13"" FontWeight=""Regular"" Margin=""3, -1, 0, 0""/>
                        </Border>
                    </VisualBrush.Visual>
                </VisualBrush>
            </TextBox.Resources>
            <TextBox.Style>
                <Style TargetType=""TextBox"">
                    <Style.Triggers>
                        <Trigger Property=""Text"" Value="""">
                            <Setter Property=""Background"" Value=""{StaticResource W0}""/>
                        </Trigger>
                    </Style.Triggers>
                </Style>
            </TextBox.Style>
        </TextBox>\n";
        /// <summary>
        /// Routes the standard Copy and Paste commands to handlers by name. WPF resolves Executed
        /// and CanExecute against methods of the code-behind class.
        /// </summary>
        public static String CommandBinding = @"
            <CommandBinding Command=""ApplicationCommands.Copy""
                      Executed=""CommandBinding_Copy_Executed""
                      CanExecute=""CommandBinding_Copy_CanExecute""/>
            <CommandBinding Command=""ApplicationCommands.Paste""
                      Executed=""CommandBinding_Paste_Executed""
                      CanExecute=""CommandBinding_Paste_CanExecute""/>
";

   

        /// <summary>
        /// CanExecute becomes true only when keyboard focus is on a TextBox. Otherwise it keeps its
        /// default of false and both commands stay disabled. Copy puts text on the clipboard only
        /// when something is selected, but marks the command handled either way, so no other
        /// handler receives it.
        /// </summary>
        public static String CommandBindingCodeCS = @"                                        
    private void CommandBinding_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        if (IsFocusedElementTextBox())
            e.CanExecute = true;
    }

    private void CommandBinding_Copy_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        TextBox textBox = Keyboard.FocusedElement as TextBox;
        if (!String.IsNullOrEmpty(textBox.SelectedText))
            Clipboard.SetText(textBox.SelectedText);
        e.Handled = true;
    }

    private void CommandBinding_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        if (IsFocusedElementTextBox())
            e.CanExecute = true;
    }

    private void CommandBinding_Paste_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        if (Clipboard.ContainsText(TextDataFormat.Text))
        {
            TextBox textBox = FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
            textBox.SelectedText = Clipboard.GetText(TextDataFormat.Text);

            if (textBox.SelectedText == Clipboard.GetText(TextDataFormat.Text))
                textBox.SelectedText = """";

            textBox.SelectionStart += Clipboard.GetText(TextDataFormat.Text).Length;
            e.Handled = true;
        }
    }

        private bool IsFocusedElementTextBox()
        {
            if (Keyboard.FocusedElement is TextBox)
                return true;
            return false;
        }
";

        /// <summary>
        /// Visual Basic rendering of CommandBindingCodeCS, with the same handler names and the same
        /// steps.
        /// </summary>
        public static String CommandBindingCodeVB = @"                                        
    Private Sub CommandBinding_Copy_CanExecute(ByVal sender As Object, ByVal e As CanExecuteRoutedEventArgs)
        If IsFocusedElementTextBox() Then
            e.CanExecute = True
        End If
    End Sub

    Private Sub CommandBinding_Copy_Executed(ByVal sender As Object, ByVal e As ExecutedRoutedEventArgs)
        Dim textBox = TryCast(Keyboard.FocusedElement, TextBox)
        If Not String.IsNullOrEmpty(textBox.SelectedText) Then
            Clipboard.SetText(textBox.SelectedText)
        End If
        e.Handled = True
    End Sub

    Private Sub CommandBinding_Paste_CanExecute(ByVal sender As Object, ByVal e As CanExecuteRoutedEventArgs)
        If IsFocusedElementTextBox() Then
            e.CanExecute = True
        End If
    End Sub

    Private Sub CommandBinding_Paste_Executed(ByVal sender As Object, ByVal e As ExecutedRoutedEventArgs)
        If Clipboard.ContainsText(TextDataFormat.Text) Then
            Dim textBox = TryCast(FocusManager.GetFocusedElement(Application.Current.MainWindow), TextBox)
            textBox.SelectedText = Clipboard.GetText(TextDataFormat.Text)

            If textBox.SelectedText = Clipboard.GetText(TextDataFormat.Text) Then
                textBox.SelectedText = """"
            End If

            textBox.SelectionStart += Clipboard.GetText(TextDataFormat.Text).Length
            e.Handled = True
        End If
    End Sub

    Private Function IsFocusedElementTextBox() As Boolean
        If TypeOf Keyboard.FocusedElement Is TextBox Then
            Return True
        End If
        Return False
    End Function
";
    }
}
