/*
 * Shows ten check boxes as a single choice among the indices 0 to 9, with the value kept through
 * TV_Universal.Estadisticas. OnCreate binds the boxes, draws the stored choice with loadData, then
 * attaches one Click handler per box. Each handler writes its own index with updateOrganizacion,
 * redraws every box from leerOrganizacion and sets the static Utilidades.UpdateMain flag. Finish
 * removes the handlers that OnCreate attached.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using tvonlineuniv.Service;

namespace tvonlineuniv.UI
{
	[Activity(Label = "PersonalizacionSettings")]
	public class PersonalizacionSettings : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The layout has to be set before the FindViewById calls below, because they search
			// this view hierarchy and would otherwise return null.
			SetContentView(Resource.Layout.activity_personalizacion);
			box0 = FindViewById<CheckBox>(Resource.Id.checkBox0);
			box1 = FindViewById<CheckBox>(Resource.Id.checkBox1);
			box2 = FindViewById<CheckBox>(Resource.Id.checkBox2);
			box3 = FindViewById<CheckBox>(Resource.Id.checkBox3);
			box4 = FindViewById<CheckBox>(Resource.Id.checkBox4);
			box5 = FindViewById<CheckBox>(Resource.Id.checkBox5);
			box6 = FindViewById<CheckBox>(Resource.Id.checkBox6);
			box7 = FindViewById<CheckBox>(Resource.Id.checkBox7);
			box8 = FindViewById<CheckBox>(Resource.Id.checkBox8);
			box9 = FindViewById<CheckBox>(Resource.Id.checkBox9);

			// This runs after all ten lookups because loadData writes to every box. It runs before
			// the handlers are attached, so the first state on screen comes only from the stored
			// value.
			loadData();

			// Click fires only on user taps, not on programmatic changes to Checked, so the writes
			// in loadData do not call these handlers again.
			box0.Click += Box0_Click;
			box1.Click += Box1_Click;
			box2.Click += Box2_Click;
			box3.Click += Box3_Click;
			box4.Click += Box4_Click;
			box5.Click += Box5_Click;
			box6.Click += Box6_Click;
			box7.Click += Box7_Click;
			box8.Click += Box8_Click;
			box9.Click += Box9_Click;
		}

		/// <summary>
		/// Each handler is removed with the same method that OnCreate added, so every removal
		/// matches its subscription.
		/// </summary>
		public override void Finish()
		{
			base.Finish();

			box0.Click -= Box0_Click;
			box1.Click -= Box1_Click;
			box2.Click -= Box2_Click;
			box3.Click -= Box3_Click;
			box4.Click -= Box4_Click;
			box5.Click -= Box5_Click;
			box6.Click -= Box6_Click;
			box7.Click -= Box7_Click;
			box8.Click -= Box8_Click;
			box9.Click -= Box9_Click;
		}

		/// <summary>
		/// Box N stands for index N in its handler and in loadData. OnCreate assigns all ten before
		/// any other use.
		/// </summary>
		private CheckBox box1;
		private CheckBox box2;
		private CheckBox box3;
		private CheckBox box4;
		private CheckBox box5;
		private CheckBox box6;
		private CheckBox box7;
		private CheckBox box8;
		private CheckBox box9;
		private CheckBox box0;



		/// <summary>
		/// A tap toggles the box on screen first. The handler then stores index 0, and loadData
		/// redraws all boxes from the value it reads back. If a checked box is tapped and
		/// leerOrganizacion still returns 0, box0 ends up checked again. UpdateMain is set last, so
		/// it stays unset if either call throws.
		/// </summary>
		private void Box0_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(0);
			loadData();
			Utilidades.UpdateMain = true;
		}


		/// <summary>
		/// This follows the same steps as Box0_Click with index 1. The handlers for boxes 2 through
		/// 9 do the same with their own index.
		/// </summary>
		private void Box1_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(1);
			loadData();
			Utilidades.UpdateMain = true;
		}

		private void Box2_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(2);
			loadData();
			Utilidades.UpdateMain = true;
		}


		private void Box3_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(3);
			loadData();
			Utilidades.UpdateMain = true;
		}


		private void Box4_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(4);
			loadData();
			Utilidades.UpdateMain = true;
		}


		private void Box5_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(5);
			loadData();
			Utilidades.UpdateMain = true;
		}

		private void Box6_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(6);
			loadData();
			Utilidades.UpdateMain = true;

		}

		private void Box7_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(7);
			loadData();
			Utilidades.UpdateMain = true;

		}


		private void Box8_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(8);
			loadData();
			Utilidades.UpdateMain = true;

		}


		private void Box9_Click(object sender, EventArgs e)
		{
			TV_Universal.Estadisticas.updateOrganizacion(9);
			loadData();
			Utilidades.UpdateMain = true;
		}

		/// <summary>
		/// Checks the box whose number equals the value read from leerOrganizacion and clears the
		/// other nine, so exactly one box is checked after each call.
		/// </summary>
		void loadData()
		{
			switch (TV_Universal.Estadisticas.leerOrganizacion())
			{
				case 0:
					box0.Checked = true;
					box1.Checked = box2.Checked = box3.Checked = box4.Checked = box5.Checked = box6.Checked = box7.Checked = box8.Checked = box9.Checked = false;
					break;
				case 1:
					box1.Checked = true;
					box0.Checked = box2.Checked = box3.Checked = box4.Checked = box5.Checked = box6.Checked = box7.Checked = box8.Checked = box9.Checked = false;
					break;
				case 2:
					box2.Checked = true;
					box1.Checked = box0.Checked = box3.Checked = box4.Checked = box5.Checked = box6.Checked = box7.Checked = box8.Checked = box9.Checked = false;
					break;
				case 3:
					box3.Checked = true;
					box1.Checked = box2.Checked = box0.Checked = box4.Checked = box5.Checked = box6.Checked = box7.Checked = box8.Checked = box9.Checked = false;
					break;
				case 4:
					box4.Checked = true;
					box1.Checked = box2.Checked = box3.Checked = box0.Checked = box5.Checked = box6.Checked = box7.Checked = box8.Checked = box9.Checked = false;
					break;
				case 5:
					box5.Checked = true;
					box1.Checked = box2.Checked = box3.Checked = box4.Checked = box0.Checked = box6.Checked = box7.Checked = box8.Checked = box9.Checked = false;
					break;
				case 6:
					box6.Checked = true;
					box1.Checked = box2.Checked = box3.Checked = box4.Checked = box5.Checked = box0.Checked = box7.Checked = box8.Checked = box9.Checked = false;
					break;


				case 7:
					box7.Checked = true;
					box1.Checked = box2.Checked = box3.Checked = box4.Checked = box5.Checked = box6.Checked = box0.Checked = box8.Checked = box9.Checked = false;
					break;


				case 8:
					box8.Checked = true;
					box1.Checked = box2.Checked = box3.Checked = box4.Checked = box5.Checked = box6.Checked = box7.Checked = box0.Checked = box9.Checked = false;
					break;

				case 9:
					box9.Checked = true;
					box1.Checked = box2.Checked = box3.Checked = box4.Checked = box5.Checked = box6.Checked = box7.Checked = box8.Checked = box0.Checked = false;
					break;
				// Any value outside 0 to 9 falls back to box0. For example, reading 12 or -1
				// leaves box0 checked and boxes 1 to 9 cleared, the same as case 0.
				default:
					box0.Checked = true;
					box1.Checked = box2.Checked = box3.Checked = box4.Checked = box5.Checked = box6.Checked = box7.Checked = box8.Checked = box9.Checked = false;
					break;

			}



		}

	}
}
