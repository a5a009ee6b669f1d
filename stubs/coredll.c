/* Stand-in for Windows CE's CoreDll.DLL: only PlaySound, which SnakeControl imports for its sounds.
   There is no sound device here, so it writes the sound it was asked to play, and the flags, to
   standard error and reports success. */
#include <stdio.h>

int PlaySound(const char *sound, void *module, int flags)
{
	(void)module;
	fprintf(stderr, "PlaySound %s 0x%x\n", sound ? sound : "(null)", flags);
	return 1;
}
