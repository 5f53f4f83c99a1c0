/*
 * Battery charge levels, each member's value being its percentage of full charge.
 */
namespace CamEasy
{
    public enum AKKU_FÜLLSTAND { LEER = 0, VIERTEL = 25, HALB = 50, DREIVIERTEL = 75, VOLL = 100 };
}
