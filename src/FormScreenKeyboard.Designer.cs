
namespace Galvalia
{
    partial class FormScreenKeyboard
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            numpadButton13 = new NumpadButton();
            numpadButton14 = new NumpadButton();
            numpadButton15 = new NumpadButton();
            numpadButton16 = new NumpadButton();
            numpadButton9 = new NumpadButton();
            numpadButton10 = new NumpadButton();
            numpadButton11 = new NumpadButton();
            numpadButton12 = new NumpadButton();
            numpadButton5 = new NumpadButton();
            numpadButton6 = new NumpadButton();
            numpadButton7 = new NumpadButton();
            numpadButton8 = new NumpadButton();
            numpadButton4 = new NumpadButton();
            numpadButton3 = new NumpadButton();
            numpadButton2 = new NumpadButton();
            numpadButton1 = new NumpadButton();
            SuspendLayout();
            // 
            // numpadButton13
            // 
            numpadButton13.AllowFocus = false;
            numpadButton13.Appearance.Font = new System.Drawing.Font("Tahoma", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton13.Appearance.Options.UseFont = true;
            numpadButton13.KeyValue = "{Right}";
            numpadButton13.Location = new System.Drawing.Point(174, 174);
            numpadButton13.Name = "numpadButton13";
            numpadButton13.Size = new System.Drawing.Size(48, 48);
            numpadButton13.TabIndex = 17;
            numpadButton13.Text = @"→";
            // 
            // numpadButton14
            // 
            numpadButton14.AllowFocus = false;
            numpadButton14.Appearance.Font = new System.Drawing.Font("Tahoma", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton14.Appearance.Options.UseFont = true;
            numpadButton14.KeyValue = "{Left}";
            numpadButton14.Location = new System.Drawing.Point(120, 174);
            numpadButton14.Name = "numpadButton14";
            numpadButton14.Size = new System.Drawing.Size(48, 48);
            numpadButton14.TabIndex = 16;
            numpadButton14.Text = @"←";
            // 
            // numpadButton15
            // 
            numpadButton15.AllowFocus = false;
            numpadButton15.Appearance.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton15.Appearance.Options.UseFont = true;
            numpadButton15.KeyValue = ".";
            numpadButton15.Location = new System.Drawing.Point(66, 174);
            numpadButton15.Name = "numpadButton15";
            numpadButton15.Size = new System.Drawing.Size(48, 48);
            numpadButton15.TabIndex = 15;
            numpadButton15.Text = ".";
            // 
            // numpadButton16
            // 
            numpadButton16.AllowFocus = false;
            numpadButton16.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton16.Appearance.Options.UseFont = true;
            numpadButton16.KeyValue = "0";
            numpadButton16.Location = new System.Drawing.Point(12, 174);
            numpadButton16.Name = "numpadButton16";
            numpadButton16.Size = new System.Drawing.Size(48, 48);
            numpadButton16.TabIndex = 14;
            numpadButton16.Text = @"0";
            // 
            // numpadButton9
            // 
            numpadButton9.AllowFocus = false;
            numpadButton9.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton9.Appearance.Options.UseFont = true;
            numpadButton9.KeyValue = "{Tab}";
            numpadButton9.Location = new System.Drawing.Point(174, 120);
            numpadButton9.Name = "numpadButton9";
            numpadButton9.Size = new System.Drawing.Size(48, 48);
            numpadButton9.TabIndex = 13;
            numpadButton9.Text = @"Tab";
            // 
            // numpadButton10
            // 
            numpadButton10.AllowFocus = false;
            numpadButton10.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton10.Appearance.Options.UseFont = true;
            numpadButton10.KeyValue = "9";
            numpadButton10.Location = new System.Drawing.Point(120, 120);
            numpadButton10.Name = "numpadButton10";
            numpadButton10.Size = new System.Drawing.Size(48, 48);
            numpadButton10.TabIndex = 12;
            numpadButton10.Text = @"9";
            // 
            // numpadButton11
            // 
            numpadButton11.AllowFocus = false;
            numpadButton11.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton11.Appearance.Options.UseFont = true;
            numpadButton11.KeyValue = "8";
            numpadButton11.Location = new System.Drawing.Point(66, 120);
            numpadButton11.Name = "numpadButton11";
            numpadButton11.Size = new System.Drawing.Size(48, 48);
            numpadButton11.TabIndex = 11;
            numpadButton11.Text = @"8";
            // 
            // numpadButton12
            // 
            numpadButton12.AllowFocus = false;
            numpadButton12.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton12.Appearance.Options.UseFont = true;
            numpadButton12.KeyValue = "7";
            numpadButton12.Location = new System.Drawing.Point(12, 120);
            numpadButton12.Name = "numpadButton12";
            numpadButton12.Size = new System.Drawing.Size(48, 48);
            numpadButton12.TabIndex = 10;
            numpadButton12.Text = @"7";
            // 
            // numpadButton5
            // 
            numpadButton5.AllowFocus = false;
            numpadButton5.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton5.Appearance.Options.UseFont = true;
            numpadButton5.KeyValue = "{Del}";
            numpadButton5.Location = new System.Drawing.Point(174, 66);
            numpadButton5.Name = "numpadButton5";
            numpadButton5.Size = new System.Drawing.Size(48, 48);
            numpadButton5.TabIndex = 9;
            numpadButton5.Text = @"Del";
            // 
            // numpadButton6
            // 
            numpadButton6.AllowFocus = false;
            numpadButton6.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton6.Appearance.Options.UseFont = true;
            numpadButton6.KeyValue = "6";
            numpadButton6.Location = new System.Drawing.Point(120, 66);
            numpadButton6.Name = "numpadButton6";
            numpadButton6.Size = new System.Drawing.Size(48, 48);
            numpadButton6.TabIndex = 8;
            numpadButton6.Text = @"6";
            // 
            // numpadButton7
            // 
            numpadButton7.AllowFocus = false;
            numpadButton7.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton7.Appearance.Options.UseFont = true;
            numpadButton7.KeyValue = "5";
            numpadButton7.Location = new System.Drawing.Point(66, 66);
            numpadButton7.Name = "numpadButton7";
            numpadButton7.Size = new System.Drawing.Size(48, 48);
            numpadButton7.TabIndex = 7;
            numpadButton7.Text = @"5";
            // 
            // numpadButton8
            // 
            numpadButton8.AllowFocus = false;
            numpadButton8.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton8.Appearance.Options.UseFont = true;
            numpadButton8.KeyValue = "4";
            numpadButton8.Location = new System.Drawing.Point(12, 66);
            numpadButton8.Name = "numpadButton8";
            numpadButton8.Size = new System.Drawing.Size(48, 48);
            numpadButton8.TabIndex = 6;
            numpadButton8.Text = @"4";
            // 
            // numpadButton4
            // 
            numpadButton4.AllowFocus = false;
            numpadButton4.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton4.Appearance.Options.UseFont = true;
            numpadButton4.KeyValue = "{Backspace}";
            numpadButton4.Location = new System.Drawing.Point(174, 12);
            numpadButton4.Name = "numpadButton4";
            numpadButton4.Size = new System.Drawing.Size(48, 48);
            numpadButton4.TabIndex = 5;
            numpadButton4.Text = @"Back";
            // 
            // numpadButton3
            // 
            numpadButton3.AllowFocus = false;
            numpadButton3.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton3.Appearance.Options.UseFont = true;
            numpadButton3.KeyValue = "3";
            numpadButton3.Location = new System.Drawing.Point(120, 12);
            numpadButton3.Name = "numpadButton3";
            numpadButton3.Size = new System.Drawing.Size(48, 48);
            numpadButton3.TabIndex = 4;
            numpadButton3.Text = @"3";
            // 
            // numpadButton2
            // 
            numpadButton2.AllowFocus = false;
            numpadButton2.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton2.Appearance.Options.UseFont = true;
            numpadButton2.KeyValue = "2";
            numpadButton2.Location = new System.Drawing.Point(66, 12);
            numpadButton2.Name = "numpadButton2";
            numpadButton2.Size = new System.Drawing.Size(48, 48);
            numpadButton2.TabIndex = 3;
            numpadButton2.Text = @"2";
            // 
            // numpadButton1
            // 
            numpadButton1.AllowFocus = false;
            numpadButton1.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numpadButton1.Appearance.Options.UseFont = true;
            numpadButton1.KeyValue = "1";
            numpadButton1.Location = new System.Drawing.Point(12, 12);
            numpadButton1.Name = "numpadButton1";
            numpadButton1.Size = new System.Drawing.Size(48, 48);
            numpadButton1.TabIndex = 2;
            numpadButton1.Text = @"1";
            // 
            // FormScreenKeyboard
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(235, 235);
            Controls.Add(numpadButton13);
            Controls.Add(numpadButton14);
            Controls.Add(numpadButton15);
            Controls.Add(numpadButton16);
            Controls.Add(numpadButton9);
            Controls.Add(numpadButton10);
            Controls.Add(numpadButton11);
            Controls.Add(numpadButton12);
            Controls.Add(numpadButton5);
            Controls.Add(numpadButton6);
            Controls.Add(numpadButton7);
            Controls.Add(numpadButton8);
            Controls.Add(numpadButton4);
            Controls.Add(numpadButton3);
            Controls.Add(numpadButton2);
            Controls.Add(numpadButton1);
            Name = "FormScreenKeyboard";
            Text = "On Screen Keyboard";
            ResumeLayout(false);
        }

        #endregion

        private NumpadButton numpadButton16;
        private NumpadButton numpadButton15;
        private NumpadButton numpadButton14;
        private NumpadButton numpadButton13;
        private NumpadButton numpadButton12;
        private NumpadButton numpadButton11;
        private NumpadButton numpadButton10;
        private NumpadButton numpadButton9;
        private NumpadButton numpadButton8;
        private NumpadButton numpadButton7;
        private NumpadButton numpadButton6;
        private NumpadButton numpadButton5;
        private NumpadButton numpadButton4;
        private NumpadButton numpadButton3;
        private NumpadButton numpadButton2;
        private NumpadButton numpadButton1;
    }
}
